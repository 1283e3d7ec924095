using System.Collections.Generic;
using UnityEngine;

// The script on every spawnable object (and on the hosts that run events): runs its event
// coroutines and carries what the spawn manager's pools need.
public class SpawnObjectScriptBase : MonoBehaviour {
	public Transform myTransform;

	// Index into WorldDefinition.ObjectDefinitions; below 0 = not a pooled spawnable.
	public int classIdx = -1;
	public bool recycled;
	public int spawnedChunkIdx = -1;
	public bool noEarlyCull;
	public bool noWhizBySound;
	public float complexity;
	public bool bIsDynamic;
	public float radius;

	// Recycle this object too when the object it was attached to is recycled.
	public bool recycleSelfWhenParentRecycled;
	public List<SpawnObjectScriptBase> notifyOnRecycle = new List<SpawnObjectScriptBase>();

	// Scripts of the child definitions' copies, paired by index with childrenSpawnInfos.
	public List<SpawnObjectScriptBase> childSpawnables = new List<SpawnObjectScriptBase>();
	public Renderer[] childRenderers = new Renderer[0];

	void Awake() {
		myTransform = transform;
	}

	public void SetupSpawnable() {
		myTransform = transform;
		childRenderers = GetComponentsInChildren<Renderer>(true);
	}

	// Templates are kept inactive; copies are switched on by SetSpawnableActive.
	public void SetupTemplate_WorldLoaded() {
		SetupSpawnable();
		gameObject.SetActive(false);
	}

	public void SetSpawnableActive(bool on) {
		gameObject.SetActive(on);
	}

	public void AddNotifyOnRecycle(SpawnObjectScriptBase child) {
		notifyOnRecycle.Add(child);
	}

	// Called by the spawn manager when this object goes back into its pool.
	public void OnRecycled() {
		WorldSpawnManager sm = GameState.Instance().spawnManager;
		foreach (SpawnObjectScriptBase child in notifyOnRecycle) {
			if (child && child.recycleSelfWhenParentRecycled && !child.recycled) {
				sm.RecycleBuildingIntoBucket(child, child.classIdx);
			}
		}
		notifyOnRecycle.Clear();
	}

	// Per-object settings drawn in the object editor; returns true when something changed.
	public virtual bool DrawGUI() {
		return false;
	}
}
