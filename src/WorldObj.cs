using System;
using System.Xml.Serialization;

// One object placed in a pattern: a class (index into WorldDefinition.ObjectDefinitions) at a grid
// cell, gridIdx = row * 64 + col.
[Serializable]
public class WorldObj {
	public int gridIdx;
	public int classIdx;

	// Set while a pattern is being merged into a combined template (WorldSaveLoad); never saved.
	[XmlIgnore]
	public bool disabled;

	public WorldObj() {
	}

	public WorldObj(int gridIdx, int classIdx) {
		this.gridIdx = gridIdx;
		this.classIdx = classIdx;
	}
}
