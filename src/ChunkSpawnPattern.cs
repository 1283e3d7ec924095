using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// One pattern: the objects placed on a 64x64 grid chunk, plus when it may be picked.
[Serializable]
public class ChunkSpawnPattern {
	// Kept sorted by gridIdx (SpawnPatternUtils inserts in order).
	public List<WorldObj> spawnObjects = new List<WorldObj>();

	// Per-class object counts, rebuilt by SpawnPatternUtils.CalculatePatternMetadata.
	[XmlIgnore]
	public int[] mClassCounts;

	// Cell occupancy, runtime only (the editor clears it); not part of the world file.
	[XmlIgnore]
	public byte[] mSpawnFootprint = new byte[64 * 64];

	// Region range the pattern may appear in; -1 = no limit.
	public int mMinStage = 0;
	public int mMaxStage = -1;
	public float mStageFrequency = 1f;

	// "Pattern Sequence Next" as typed in the editor, which numbers patterns from 1 (like its
	// "PATTERN: n / N" header and the test dialog's pattern field); -1 = none.
	public int mNextPatternUserInput = -1;

	// Index of the pattern to follow this one, or -1 for none.
	public int nextPatternIdx {
		get { return mNextPatternUserInput > 0 ? mNextPatternUserInput - 1 : -1; }
	}
}
