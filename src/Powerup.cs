using UnityEngine;
using System.Collections.Generic;

// A pickup in the world: a trigger the ship flies through. The player decides what it does
// (Player.CanGrabPowerup / NotifyTouchedPowerup); the pickup then leaves the world.
public class Powerup : MonoBehaviour {

	public enum PowerupType { PT_Boost, PT_Coin, PT_Jump, PT_Pain, PT_Shield, PT_RegionWarp }

	public PowerupType type;
	public AudioClip touchClip;

	// The pickups now in the world (enabled ones).
	static List<Powerup> sLivePowerups = new List<Powerup>();

	Vector3 mHomeLocalPos;
	bool mMagnetized;

	public static void ResetAllPowerupsList() {
		sLivePowerups.Clear();
	}

	void Awake() {
		mHomeLocalPos = transform.localPosition;
	}

	void OnEnable() {
		sLivePowerups.Add(this);
	}

	void OnDisable() {
		sLivePowerups.Remove(this);
		// A coin the magnet moved goes back to its place in the object that carries it.
		if (mMagnetized)
			transform.localPosition = mHomeLocalPos;
		mMagnetized = false;
	}

	void OnTriggerEnter(Collider c) {
		for (Transform t = c.transform; t; t = t.parent) {
			Player p = t.GetComponent<Player>();
			if (p) {
				TryGrab(p);
				return;
			}
		}
	}

	void TryGrab(Player p) {
		if (!p.CanGrabPowerup(type))
			return;
		p.NotifyTouchedPowerup(type, touchClip);

		// A pooled spawnable goes back to its bucket; a pickup inside another object just hides
		// until that object is spawned again.
		SpawnObjectScriptBase s = GetComponent<SpawnObjectScriptBase>();
		WorldSpawnManager sm = GameState.Instance().spawnManager;
		if (s && s.classIdx >= 0 && sm) {
			sm.RecycleBuildingIntoBucket(s, s.classIdx);
		} else {
			gameObject.SetActive(false);
		}
	}

	// The magnet ability: coins within range fly to the ship and are collected when they reach it.
	public static void UpdateMagnet(Player p, float range) {
		Vector3 ship = p.transform.position;
		float step = (Mathf.Max(p.mDesiredVelocity.x, 0f) + 200f) * Time.deltaTime;
		foreach (Powerup pu in sLivePowerups.ToArray()) {
			if (pu.type != PowerupType.PT_Coin || !pu.gameObject.activeInHierarchy)
				continue;
			Vector3 pos = pu.transform.position;
			if (!pu.mMagnetized) {
				if ((pos - ship).sqrMagnitude > range * range)
					continue;
				pu.mMagnetized = true;
				p.TriggerMagnetEffect();
			}
			pu.transform.position = Vector3.MoveTowards(pos, ship, step);
			if ((pu.transform.position - ship).sqrMagnitude < 4f)
				pu.TryGrab(p);
		}
	}
}
