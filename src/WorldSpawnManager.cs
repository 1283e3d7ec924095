using UnityEngine;
using System.Collections.Generic;

// The round's world: creates the player, lays pattern chunks (GridSize() square, 64x64 cells) in rows
// ahead of the ship and in lanes beside it, pools their objects per class and recycles the chunks left
// behind. Chunk row cx starts at x = start.x + cx*GridSize(); rows below INTRO_ROWS are the empty intro
// run, and every pattern row belongs to a region (stage) of stageLengthOverride rows.
public class WorldSpawnManager : MonoBehaviour {

	public static string TAG_BUILDINGS = "Buildings";
	public static Vector3 RECYCLE_LOC = new Vector3(0f, -5000f, 0f);
	public static int mChunkSubgridSubdivisions = (int)SpawnPatternUtils.mGridSubdivisions;

	// Magnet ability: coins this close to the ship fly to it (0 = no magnet). Set by CalculatePowerupScale.
	public static float mPowerupMagnetRange;
	public static float MAGNET_RANGE = 60f;

	const int INTRO_ROWS = 2;		// Player.StartRound moves a skipIntro ship 2 grid sizes ahead
	const int ROWS_AHEAD = 2;
	const int LANES_BESIDE = 1;

	public GameObject mFootprintDebugPrefab;
	// Pickups whose kind waits for an unlock item; others (coins, Pain) need none.
	public PowerupPrefabInfo[] mPowerupPrefabs = new PowerupPrefabInfo[0];
	// Clouds: triggers on LAYER_CLOUDS that the ship flies into (Player.OnTriggerEnter), laid with the
	// chunks of the regions that have them, up to MAX_CLOUDS_PER_CHUNK at a cloudDensity of 1.
	public GameObject mCloudPrefab;
	const int MAX_CLOUDS_PER_CHUNK = 6;
	// The in-world score markers stand this far ahead of the ship.
	static Vector3 SCORE_MARKER_OFFSET = new Vector3(400f, 40f, 0f);

	[System.NonSerialized] public WorldDefinition worldDef;
	[System.NonSerialized] public Player player;

	List<SpawnedChunk> mChunks = new List<SpawnedChunk>();
	Dictionary<int, BuildingPool> mPools = new Dictionary<int, BuildingPool>();
	Dictionary<int, WorldStage> mStages = new Dictionary<int, WorldStage>();
	Dictionary<int, int> mRowStages = new Dictionary<int, int>();
	Dictionary<int, int> mLaneLastPattern = new Dictionary<int, int>();
	List<GameObject> mCleanupObjs = new List<GameObject>();
	Dictionary<int, bool> mCloudStages = new Dictionary<int, bool>();
	Dictionary<SpawnedChunk, List<GameObject>> mChunkClouds = new Dictionary<SpawnedChunk, List<GameObject>>();
	Stack<GameObject> mCloudPool = new Stack<GameObject>();
	Dictionary<FloatingScoreData, GameObject> mScoreMarkers = new Dictionary<FloatingScoreData, GameObject>();

	Vector3 mOrigin;
	int mCurrentStage = -1;
	int mStageBase, mStageBaseRow;
	int mLastRow;
	int mForcedPattern = -1;
	bool mStopAdvancing;
	int mNextChunkID;

	public static void StaticInit() {
		CalculatePowerupScale();
	}

	public static int GetSpaceIndex(int row, int col) {
		return SpawnPatternUtils.GetSpaceIndex(row, col);
	}

	public static void CalculatePowerupScale() {
		GameState gs = GameState.Instance();
		mPowerupMagnetRange = gs.mStatsLogic.IsAbilityActive(gs.mStats, ItemID.Ability_Magnet) ? MAGNET_RANGE : 0f;
	}

	public void NotifyAbilitiesChanged() {
		CalculatePowerupScale();
	}

	public float GridSize() {
		return SpawnPatternUtils.mGridSize;
	}

	public int CurrentStage() {
		return mCurrentStage;
	}

	public void StartRound(WorldDefinition def) {
		CleanupWorld(false);
		worldDef = def;
		mStages.Clear();
		mCloudStages.Clear();
		mScoreMarkers.Clear();
		GameState gs = GameState.Instance();
		Transform start = gs.mPlayerStartPoint;
		// The ship is built once per spawn manager; restarts reuse it.
		if (!player) {
			player = ((GameObject)Instantiate(gs.mPlayerPrefab.gameObject, start.position, start.rotation)).GetComponent<Player>();
			player.InitGameMode(def.playerDef);
		}

		GameEnvironmentOverride parms = gs.overrideParms;
		mStageBase = parms != null ? parms.startStageIndex : 0;
		mForcedPattern = parms != null ? parms.patternIndex : -1;
		mStageBaseRow = INTRO_ROWS;
		mCurrentStage = -1;
		mLastRow = int.MinValue;
		mStopAdvancing = false;
		mOrigin = new Vector3(start.position.x, 0f, start.position.z - GridSize() / 2);

		player.StartRound(gs.roundStats, def.playerDef);
		UpdateChunks();
	}

	// The round's in-world score markers (GameState.GetInWorldPlayerHighscores): each one's text rides
	// ahead of the ship until the round's score passes it.
	public void ShowScoreMarkers(List<FloatingScoreData> scores) {
		foreach (FloatingScoreData d in scores) {
			Vector3 offset = SCORE_MARKER_OFFSET + Vector3.up * 20f * mScoreMarkers.Count;
			GameObject text = player.AddSkyMessage(d.displayText + d.score, 0f, 0f, 1f, player.transform.position + offset);
			text.transform.parent = player.transform;
			mScoreMarkers[d] = text;
		}
	}

	void UpdateScoreMarkers() {
		long score = GameState.Instance().roundStats.score;
		foreach (FloatingScoreData d in new List<FloatingScoreData>(mScoreMarkers.Keys)) {
			if (score <= d.score)
				continue;
			Destroy(mScoreMarkers[d]);
			mScoreMarkers.Remove(d);
			if (d.onPass != null)
				d.onPass();
		}
	}

	void Update() {
		if (!player || worldDef == null)
			return;
		UpdateChunks();
		UpdateScoreMarkers();
		if (mPowerupMagnetRange > 0f && !player.Dead())
			Powerup.UpdateMagnet(player, mPowerupMagnetRange);
	}

	int RowOf(float x) { return Mathf.FloorToInt((x - mOrigin.x) / GridSize()); }
	int LaneOf(float z) { return Mathf.FloorToInt((z - mOrigin.z) / GridSize()); }
	float RowX(int row) { return mOrigin.x + row * GridSize(); }

	int StageOfRow(int row) {
		int stage;
		if (mRowStages.TryGetValue(row, out stage))
			return stage;
		if (row < INTRO_ROWS)
			return -1;
		int len = worldDef.stageLengthOverride;
		if (len <= 0 || mStopAdvancing)		// -1: one endless region
			return mStopAdvancing ? mCurrentStage : mStageBase;
		return mStageBase + (row - mStageBaseRow) / len;
	}

	void UpdateChunks() {
		Vector3 p = player.transform.position;
		int pRow = RowOf(p.x), pLane = LaneOf(p.z);

		// Rows get their region in order up to the spawn horizon, even the ones a warp jumps over.
		for (int row = Mathf.Max(mLastRow + 1, pRow - 1); row <= pRow + ROWS_AHEAD; row++) {
			int stage = StageOfRow(row);
			mRowStages[row] = stage;
			if (mCurrentStage < 0 && stage >= 0)
				EnterStage(stage);		// the round's first region starts with the first spawn
			mLastRow = row;
		}
		// A region is cleared when the ship reaches the first row of the next one.
		int shipStage = StageOfRow(pRow);
		if (shipStage > mCurrentStage && !mStopAdvancing)
			EnterStage(shipStage);

		for (int i = mChunks.Count - 1; i >= 0; i--) {
			SpawnedChunk c = mChunks[i];
			int cRow = c.gridX / mChunkSubgridSubdivisions, cLane = c.gridY / mChunkSubgridSubdivisions;
			if (cRow < pRow - 1 || Mathf.Abs(cLane - pLane) > LANES_BESIDE + 1) {
				RecycleChunk(c);
				mChunks.RemoveAt(i);
			}
		}

		for (int row = pRow - 1; row <= pRow + ROWS_AHEAD; row++)
			for (int lane = pLane - LANES_BESIDE; lane <= pLane + LANES_BESIDE; lane++)
				if (FindChunk(row, lane) == null)
					SpawnChunk(row, lane);
	}

	void EnterStage(int stage) {
		if (mCurrentStage >= 0 && !GameState.Instance().RegionClearedShouldContinue()) {
			mStopAdvancing = true;		// a portal return is starting
			return;
		}
		mCurrentStage = stage;
		player.AdvanceToStage(stage);
		player.BeginStageMessage(0f);
	}

	public void OverrideStage(int stage) {
		mCurrentStage = stage;
		mStageBase = stage;
		mStageBaseRow = Mathf.Max(mLastRow + 1, INTRO_ROWS);
	}

	// Moves the ship to the start of the region after the one it is flying through.
	public void WarpPlayerThroughRegion() {
		Vector3 p = player.transform.position;
		int row = Mathf.Max(RowOf(p.x), INTRO_ROWS - 1);
		int stage = StageOfRow(row);
		int target = row + 1;
		if (worldDef.stageLengthOverride > 0 && !mStopAdvancing)
			while (StageOfRow(target) <= stage)
				target++;
		player.transform.position = new Vector3(RowX(target) + 1f, p.y, p.z);
		UpdateChunks();
	}

	SpawnedChunk FindChunk(int row, int lane) {
		foreach (SpawnedChunk c in mChunks)
			if (c.gridX == row * mChunkSubgridSubdivisions && c.gridY == lane * mChunkSubgridSubdivisions)
				return c;
		return null;
	}

	void SpawnChunk(int row, int lane) {
		SpawnedChunk c = new SpawnedChunk();
		c.gridX = row * mChunkSubgridSubdivisions;
		c.gridY = lane * mChunkSubgridSubdivisions;
		c.activeBuildings = new BuildingPool();
		c.spawnChunkID = ++mNextChunkID;
		c.mSourceStage = StageOfRow(row);
		mChunks.Add(c);

		if (row >= INTRO_ROWS && worldDef.patterns.mPatterns.Count > 0) {
			int last;
			if (!mLaneLastPattern.TryGetValue(lane, out last))
				last = -1;
			c.mPatternIdx = PickPattern(c.mSourceStage, last);
			mLaneLastPattern[lane] = c.mPatternIdx;

			Vector3 chunkOrigin = new Vector3(RowX(row), 0f, mOrigin.z + lane * GridSize());
			List<SpawnObjectInfo> defs = worldDef.ObjectDefinitions;
			foreach (WorldObj o in worldDef.patterns.mPatterns[c.mPatternIdx].spawnObjects) {
				if (o.disabled || o.classIdx < 0 || o.classIdx >= defs.Count || !defs[o.classIdx].prefab || !PickupUnlocked(defs[o.classIdx].prefab))
					continue;
				SpawnObjectInfo info = defs[o.classIdx];
				Vector3 pos = chunkOrigin + WorldEditor.GetWorldPosition(o.gridIdx, Vector3.zero) + info.offset.ToVector();
				SpawnObjectScriptBase obj = GetBuildingFromBucket(o.classIdx, pos, info.prefab.transform.rotation, true);
				obj.spawnedChunkIdx = c.spawnChunkID;
				c.activeBuildings.mPool.Push(obj);
			}
			if (StageHasClouds(c.mSourceStage))
				SpawnClouds(c, chunkOrigin);
		}
	}

	bool PickupUnlocked(GameObject prefab) {
		Powerup pu = prefab.GetComponent<Powerup>();
		GameState gs = GameState.Instance();
		foreach (PowerupPrefabInfo p in mPowerupPrefabs)
			if (pu && p.Prefab.GetComponent<Powerup>().type == pu.type)
				return gs.mStatsLogic.IsItemUnlocked(gs.mStats, p.mRequiredItemUnlock);
		return true;
	}

	// Every region has clouds with alwaysSpawnClouds; with spawnClouds, about every other one.
	bool StageHasClouds(int stage) {
		bool clouds;
		if (!mCloudStages.TryGetValue(stage, out clouds)) {
			clouds = worldDef.alwaysSpawnClouds || (worldDef.spawnClouds && Random.value < 0.5f);
			mCloudStages[stage] = clouds;
		}
		return clouds;
	}

	void SpawnClouds(SpawnedChunk c, Vector3 chunkOrigin) {
		List<GameObject> clouds = new List<GameObject>();
		int count = Mathf.RoundToInt(worldDef.cloudDensity * MAX_CLOUDS_PER_CHUNK);
		for (int i = 0; i < count; i++) {
			GameObject cloud = mCloudPool.Count > 0 ? mCloudPool.Pop() : (GameObject)Instantiate(mCloudPrefab, transform);
			cloud.transform.position = chunkOrigin + new Vector3(Random.value * GridSize(), 0f, Random.value * GridSize());
			cloud.SetActive(true);
			clouds.Add(cloud);
		}
		mChunkClouds[c] = clouds;
	}

	// Sequence-next first, then a frequency-weighted pick among the patterns allowed in the stage.
	int PickPattern(int stage, int lastIdx) {
		List<ChunkSpawnPattern> patterns = worldDef.patterns.mPatterns;
		if (mForcedPattern >= 0 && mForcedPattern < patterns.Count)
			return mForcedPattern;
		if (lastIdx >= 0 && patterns[lastIdx].nextPatternIdx >= 0 && patterns[lastIdx].nextPatternIdx < patterns.Count)
			return patterns[lastIdx].nextPatternIdx;

		WorldStage ws;
		if (!mStages.TryGetValue(stage, out ws)) {
			ws = new WorldStage();
			ws.mStageSpawnPatterns = new List<PatternSelection>();
			for (int i = 0; i < patterns.Count; i++) {
				ChunkSpawnPattern p = patterns[i];
				if ((p.mMinStage == -1 || stage >= p.mMinStage) && (p.mMaxStage == -1 || stage <= p.mMaxStage))
					ws.mStageSpawnPatterns.Add(new PatternSelection(i, Mathf.Max(0f, p.mStageFrequency)));
			}
			mStages[stage] = ws;
		}

		List<PatternSelection> sel = ws.mStageSpawnPatterns;
		if (sel.Count == 0)
			return Random.Range(0, patterns.Count);
		float total = 0f;
		foreach (PatternSelection s in sel)
			total += s.patternWeight;
		if (total <= 0f)
			return sel[Random.Range(0, sel.Count)].patternIdx;
		float pick = Random.value * total;
		foreach (PatternSelection s in sel) {
			pick -= s.patternWeight;
			if (pick < 0f)
				return s.patternIdx;
		}
		return sel[sel.Count - 1].patternIdx;
	}

	void RecycleChunk(SpawnedChunk c) {
		foreach (SpawnObjectScriptBase o in c.activeBuildings.mPool)
			if (o)
				RecycleBuildingIntoBucket(o, o.classIdx, true, false);
		c.activeBuildings.mPool.Clear();
		List<GameObject> clouds;
		if (mChunkClouds.TryGetValue(c, out clouds)) {
			foreach (GameObject cloud in clouds) {
				cloud.SetActive(false);
				mCloudPool.Push(cloud);
			}
			mChunkClouds.Remove(c);
		}
	}

	BuildingPool GetPool(int classIdx) {
		BuildingPool pool;
		if (!mPools.TryGetValue(classIdx, out pool)) {
			pool = new BuildingPool();
			mPools[classIdx] = pool;
		}
		return pool;
	}

	public SpawnObjectScriptBase GetBuildingFromBucket(int classIdx, Vector3 pos, Quaternion rot, bool fireSpawnEvents) {
		SpawnObjectInfo info = worldDef.ObjectDefinitions[classIdx];
		Stack<SpawnObjectScriptBase> pool = GetPool(classIdx).mPool;
		SpawnObjectScriptBase obj = null;
		while (!obj && pool.Count > 0)
			obj = pool.Pop();

		if (obj) {
			// Pickups on a pooled object come back with it.
			foreach (Powerup pu in obj.GetComponentsInChildren<Powerup>(true))
				if (pu.gameObject != obj.gameObject)
					pu.gameObject.SetActive(true);
		} else {
			if (!info.prefab)
				return null;
			GameObject go = (GameObject)Instantiate(info.prefab, pos, rot);
			obj = go.GetComponent<SpawnObjectScriptBase>();
			obj.SetupSpawnable();
			obj.classIdx = classIdx;
			// Solid parts are buildings to the ship (Player.OnControllerColliderHit and its raycasts).
			foreach (Collider col in go.GetComponentsInChildren<Collider>(true)) {
				if (!col.isTrigger) {
					col.gameObject.tag = TAG_BUILDINGS;
					col.gameObject.layer = GameState.LAYER_BUILDINGS;
				}
			}
		}

		obj.transform.position = pos;
		obj.transform.rotation = rot;
		obj.recycled = false;
		obj.spawnedChunkIdx = -1;
		obj.SetSpawnableActive(true);
		if (fireSpawnEvents)
			GameEventStateManager.Instance().ExecuteEventsForSpawnObject(obj, info, 0);
		return obj;
	}

	// recycleChildren: also recycle the objects that asked to go with it; removeFromChunk: drop it from
	// the live list of the chunk that spawned it (false when the chunk itself is being recycled).
	public void RecycleBuildingIntoBucket(SpawnObjectScriptBase obj, int classIdx, bool recycleChildren = true, bool removeFromChunk = true) {
		if (obj.recycled)
			return;
		obj.recycled = true;
		if (removeFromChunk && obj.spawnedChunkIdx >= 0) {
			foreach (SpawnedChunk c in mChunks) {
				if (c.spawnChunkID == obj.spawnedChunkIdx) {
					List<SpawnObjectScriptBase> live = new List<SpawnObjectScriptBase>(c.activeBuildings.mPool);
					live.Remove(obj);
					live.Reverse();
					c.activeBuildings.mPool = new Stack<SpawnObjectScriptBase>(live);
					break;
				}
			}
		}
		obj.spawnedChunkIdx = -1;
		obj.SetSpawnableActive(false);
		MovementManager.Stop(obj);
		obj.transform.parent = null;
		obj.transform.position = RECYCLE_LOC;
		GetPool(classIdx).mPool.Push(obj);
		if (recycleChildren)
			obj.OnRecycled();
	}

	public void AddRoundCleanupObj(GameObject go) {
		mCleanupObjs.Add(go);
	}

	// Recycles the chunks and destroys the round's extra objects; destroyAll (the world is going away)
	// also destroys the pooled objects and the ship.
	public void CleanupWorld(bool destroyAll) {
		foreach (SpawnedChunk c in mChunks)
			RecycleChunk(c);
		mChunks.Clear();
		mRowStages.Clear();
		mLaneLastPattern.Clear();

		foreach (GameObject go in mCleanupObjs) {
			if (!go)
				continue;
			SpawnObjectScriptBase s = go.GetComponent<SpawnObjectScriptBase>();
			if (s && s.recycled && !destroyAll)
				continue;		// parked in a pool
			go.SetActive(false);
			Destroy(go);
		}
		mCleanupObjs.Clear();

		if (destroyAll) {
			foreach (BuildingPool pool in mPools.Values)
				foreach (SpawnObjectScriptBase o in pool.mPool)
					if (o)
						Destroy(o.gameObject);
			mPools.Clear();
			if (player) {
				player.CleanupRound();
				player.gameObject.SetActive(false);
				Destroy(player.gameObject);
				player = null;
			}
		}
	}

	public SpawnObjectInfo GetSpawnableDefFromObj(GameObject hit) {
		for (Transform t = hit.transform; t; t = t.parent) {
			SpawnObjectScriptBase s = t.GetComponent<SpawnObjectScriptBase>();
			if (s && s.classIdx >= 0 && s.classIdx < worldDef.ObjectDefinitions.Count)
				return worldDef.ObjectDefinitions[s.classIdx];
		}
		return null;
	}
}
