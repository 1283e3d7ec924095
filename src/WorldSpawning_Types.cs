using UnityEngine;
using System.Collections.Generic;

//provides metadata about a spawned chunk that tells us its' size and which patterns where spawned (so we can spawn respawn or powerup hints potentially)
//represents one chunk. chunk contains multiple stages, sometimes.
public class SpawnedChunk
{
    /// <summary>
    /// These are grid cell indices, not chunk indices, so convert them before comparing with chunk
    /// positions.
    /// </summary>
    public int gridX; //world grid space index (notably, NOT chunk index)
    public int gridY; //world grid space index (notably, NOT chunk index)

    public int nextSpawnRow; //the next row (length wise) in chunk that will be spawned
    /// <summary>
    /// A value of -1 means no pattern has been chosen yet.
    /// </summary>
    public int mPatternIdx = -1;

    public bool spawned;

    public BuildingPool activeBuildings;

    public int mSourceStage;

    public byte[] chunkSpawnedBits;
    public int spawnChunkID;
};

//a pool of buildings
public class BuildingPool
{
    /// <summary>
    /// Reserves room for 150 buildings up front, so that normal pool sizes do not cause
    /// reallocation.
    /// </summary>
    public Stack<SpawnObjectScriptBase> mPool = new Stack<SpawnObjectScriptBase>(150);
};

//this represents one chunk with multiple stages. It determines the chunk size and what patterns to use to spawn a chunk & when (by stage)
[System.Serializable]
public class WorldStage
{
    public WorldStage(){}

    //total patterns in the chunk are calculated by NUM * NUM_STAGES
    public static int NUM_PATTERNS_PER_STAGE = 8;

    public bool bPreSpawned;

    //this vector contains multiple pattern ids to pull from to spawn the stage, and each pattern can have multiple different instances of that pattern
    public List<PatternSelection> mStageSpawnPatterns;

    public bool IsPreSpawned(){return bPreSpawned;}
};

[System.Serializable]
public class BuildingPrefabInfo
{
    //holder for a 'modular building'
    public GameObject Prefab;

    //this represents which spaces an modular building takes up
    public GridPoint[] mSpacesToOccupy = new GridPoint[] {new GridPoint(0,0)};

    //which rotations are allowed?
    public int[] mAllowedRotations;

}

[System.Serializable]
public class PowerupPrefabInfo
{
    //prefab to spawn
    public GameObject Prefab;

    //how frequent or rare is the powerup? 1.0 = every chunk section, 0.01 = must have a minimum of 100 chunk sections to appear
    public float mFrequency;

    //minimum index in the chunk pattern index to appear (inclusive) NOTE: wrong. it is per stage (kind of like a challenge). global index OK now
    public int mMinStage;

    //maximum index in the chunk pattern index to appear (inclusive) NOTE wrong. see above. OK now
    public int mMaxStage = -1;

    //only appear once this item has been unlocked (generally, challenged, implicator)
    public ItemID mRequiredItemUnlock;

    // minimum distance to spawned powerup until we can spawn next one for the purpose of having a minimum amount of powerups at all times
    public float mMinDistanceBetween;
}
