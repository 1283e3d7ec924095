using System.Collections;
using UnityEngine;

/// <summary>
/// Finds game events by dotted path ("CameraShakes.Crash") in the current world's events, then in
/// the shared ones (Worlds/SharedEvents), and starts them as coroutines.
/// </summary>
public class GameEventStateManager
{
	static GameEventStateManager mInstance;

	WorldDefinition mWorldDef;
	GameEventsCollection mSharedEvents;
	bool mSharedEventsLoaded;
	int mLastContextID;

	public static void Init()
	{
		mInstance = new GameEventStateManager();
	}

	public static GameEventStateManager Instance()
	{
		if (mInstance == null)
		{
			Init();
		}
		return mInstance;
	}

	public void Reset(WorldDefinition def)
	{
		mWorldDef = def;
		// The shared events are loaded once, on the first world.
		if (!mSharedEventsLoaded)
		{
			mSharedEventsLoaded = true;
			WorldSaveData shared = WorldSaveLoad.LoadFromFile("SharedEvents", false, GameState.BUILTIN_WORLD_DIR, false);
			if (shared != null && shared.worldDef != null)
			{
				mSharedEvents = shared.worldDef.gameEvents;
			}
		}
	}

	public GameEventBase FindEventFromPath(string path)
	{
		GameEventBase ev = FindInCollection(mWorldDef != null ? mWorldDef.gameEvents : null, path);
		return ev != null ? ev : FindInCollection(mSharedEvents, path);
	}

	static GameEventBase FindInCollection(GameEventsCollection events, string path)
	{
		if (events == null)
		{
			return null;
		}
		GameEventBase ev = events.rootGroup;
		foreach (string id in path.Split('.'))
		{
			if (ev == null)
			{
				break;
			}
			ev = ev.FindDirectChild(id);
		}
		return ev;
	}

	// Starts the event and returns at once. contextID -1 gives the run a new context.
	// reportMissing: log when the path isn't found.
	public void ExecuteEvent(string path, SpawnObjectScriptBase source, int contextID = -1, bool reportMissing = true)
	{
		GameEventBase ev = FindEventFromPath(path);
		if (ev == null)
		{
			if (reportMissing)
			{
				Debug.LogWarning("Couldn't find game event: " + path);
			}
			return;
		}
		if (contextID == -1)
		{
			contextID = ++mLastContextID;
		}
		source.StartCoroutine(ev.Execute(source, contextID));
	}

	// Fires the object's event and, through its children, theirs after each child's eventDelay.
	public void ExecuteEventsForSpawnObject(SpawnObjectScriptBase obj, SpawnObjectInfo info, float delay)
	{
		if (!string.IsNullOrEmpty(info.GameEventName))
		{
			if (delay > 0f)
			{
				obj.StartCoroutine(ExecuteAfter(delay, info.GameEventName, obj));
			}
			else
			{
				ExecuteEvent(info.GameEventName, obj);
			}
		}
		// childSpawnables pairs with childrenSpawnInfos by index; a missing child's entry is null.
		for (int i = 0; i < info.childrenSpawnInfos.Count; i++)
		{
			SpawnObjectChild child = info.childrenSpawnInfos[i];
			if (obj.childSpawnables[i])
			{
				ExecuteEventsForSpawnObject(obj.childSpawnables[i], child.childLink, delay + child.eventDelay);
			}
		}
	}

	IEnumerator ExecuteAfter(float delay, string path, SpawnObjectScriptBase obj)
	{
		yield return new WaitForSeconds(delay);
		ExecuteEvent(path, obj);
	}
}
