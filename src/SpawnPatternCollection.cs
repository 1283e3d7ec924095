using System;
using System.Collections.Generic;

// The patterns of a world (WorldDefinition.patterns).
[Serializable]
public class SpawnPatternCollection {
	public List<ChunkSpawnPattern> mPatterns = new List<ChunkSpawnPattern>();
}
