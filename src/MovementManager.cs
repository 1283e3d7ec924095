using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves and rotates spawnables for GE_MoveObject and GE_RotateObject. Each object has one
/// MovementInstance; a new move or rotation replaces the old one and gets a new unique id.
/// Stepped once per frame by a hidden driver object (the world editor also pumps UpdateAll).
/// </summary>
public static class MovementManager
{
	public class MovementInstance
	{
		public int movementUniqueID;
		public bool moving;
		public int rotationUniqueID;
		public bool rotating;

		internal Transform mTransform;
		internal MoveObjectParameters mMove;
		internal Vector3 mMoveStart, mMoveEnd;
		internal float mMoveTime, mSpeed, mTravelled;
		internal RotateObjectParameters mRotate;
		internal Quaternion mRotStart, mRotEnd;
		internal float mRotTime, mRotSpeed, mRotTravelled;
	}

	class Driver : MonoBehaviour
	{
		void Update()
		{
			UpdateAll();
		}
	}

	static Dictionary<SpawnObjectScriptBase, MovementInstance> mInstances = new Dictionary<SpawnObjectScriptBase, MovementInstance>();
	static int mLastID;
	static int mLastUpdateFrame = -1;
	static Driver mDriver;

	public static void init()
	{
		mInstances.Clear();
		mLastUpdateFrame = -1;
		if (!mDriver)
		{
			GameObject go = new GameObject("MovementManager");
			go.hideFlags = HideFlags.HideAndDontSave;
			mDriver = go.AddComponent<Driver>();
		}
	}

	// The instance with a new move (or rotation) id. Without a spawnable there is nothing to move:
	// an idle instance is returned.
	static MovementInstance GetInstance(SpawnObjectScriptBase s, bool rotation)
	{
		MovementInstance inst;
		if (!s)
		{
			Debug.LogWarning("MovementManager: object has no SpawnObjectScriptBase, not moved");
			return new MovementInstance();
		}
		if (!mInstances.TryGetValue(s, out inst))
		{
			inst = new MovementInstance();
			mInstances[s] = inst;
		}
		inst.mTransform = s.transform;
		if (rotation)
		{
			inst.rotationUniqueID = ++mLastID;
		}
		else
		{
			inst.movementUniqueID = ++mLastID;
		}
		return inst;
	}

	// A recycled object's move and rotation end with it, as deactivating it ends its event coroutines.
	public static void Stop(SpawnObjectScriptBase s)
	{
		MovementInstance inst;
		if (mInstances.TryGetValue(s, out inst))
		{
			inst.moving = false;
			inst.rotating = false;
		}
	}

	// The goal is the offset from the target (its axes in Local space), or from the object's own
	// start in world axes when there is no target.
	public static MovementInstance StartMovement(SpawnObjectScriptBase s, GameObject target, MoveObjectParameters p)
	{
		MovementInstance inst = GetInstance(s, false);
		if (!inst.mTransform)
		{
			return inst;
		}
		Vector3 offset = p.offset.ToVector();
		inst.mMove = p;
		inst.mMoveStart = inst.mTransform.position;
		if (target)
		{
			inst.mMoveEnd = target.transform.position + (p.targetOffsetSpace == OffsetSpace.Local ? target.transform.TransformDirection(offset) : offset);
		}
		else
		{
			inst.mMoveEnd = inst.mMoveStart + offset;
		}
		inst.mMoveTime = 0f;
		inst.mSpeed = 0f;
		inst.mTravelled = 0f;
		inst.moving = true;
		return inst;
	}

	// rotationOffset is Euler degrees applied to the target's rotation (or the object's own when
	// there is no target): about world axes in World space, about its own axes in Local space.
	public static MovementInstance StartRotation(SpawnObjectScriptBase s, Transform target, RotateObjectParameters p)
	{
		MovementInstance inst = GetInstance(s, true);
		if (!inst.mTransform)
		{
			return inst;
		}
		Quaternion offset = Quaternion.Euler(p.rotationOffset.ToVector());
		Quaternion from = target ? target.rotation : inst.mTransform.rotation;
		inst.mRotate = p;
		inst.mRotStart = inst.mTransform.rotation;
		inst.mRotEnd = p.targetOffsetSpace == OffsetSpace.Local ? from * offset : offset * from;
		inst.mRotTime = 0f;
		inst.mRotSpeed = 0f;
		inst.mRotTravelled = 0f;
		inst.rotating = true;
		return inst;
	}

	// Advances every active move by Time.deltaTime; runs at most once per frame.
	public static void UpdateAll()
	{
		if (mLastUpdateFrame == Time.frameCount)
		{
			return;
		}
		mLastUpdateFrame = Time.frameCount;
		float dt = Time.deltaTime;
		List<SpawnObjectScriptBase> finished = null;
		foreach (KeyValuePair<SpawnObjectScriptBase, MovementInstance> pair in mInstances)
		{
			MovementInstance inst = pair.Value;
			if (!pair.Key || !inst.mTransform)
			{
				inst.moving = false;
				inst.rotating = false;
			}
			if (inst.moving)
			{
				StepMove(inst, dt);
			}
			if (inst.rotating)
			{
				StepRotation(inst, dt);
			}
			if (!inst.moving && !inst.rotating)
			{
				if (finished == null)
				{
					finished = new List<SpawnObjectScriptBase>();
				}
				finished.Add(pair.Key);
			}
		}
		if (finished != null)
		{
			foreach (SpawnObjectScriptBase s in finished)
			{
				mInstances.Remove(s);
			}
		}
	}

	static void StepMove(MovementInstance inst, float dt)
	{
		MoveObjectParameters p = inst.mMove;
		Vector3 path = inst.mMoveEnd - inst.mMoveStart;
		float length = path.magnitude;
		float k = Progress(p.moveType, p.Interpolate_Time, p.Acceleration, p.Accelerate_MaxSpeed, length, dt,
			ref inst.mMoveTime, ref inst.mSpeed, ref inst.mTravelled);
		Transform t = inst.mTransform;
		Vector3 pos = Vector3.Lerp(inst.mMoveStart, inst.mMoveEnd, k);
		if (p.faceMovementDirection && length > 0f)
		{
			t.rotation = Quaternion.LookRotation(path / length);
		}
		t.position = pos;
		if (k >= 1f)
		{
			inst.moving = false;
		}
	}

	static void StepRotation(MovementInstance inst, float dt)
	{
		RotateObjectParameters p = inst.mRotate;
		// Acceleration and max speed are in degrees per second.
		float k = Progress(p.moveType, p.Interpolate_Time, p.Acceleration, p.Accelerate_MaxSpeed,
			Quaternion.Angle(inst.mRotStart, inst.mRotEnd), dt, ref inst.mRotTime, ref inst.mRotSpeed, ref inst.mRotTravelled);
		inst.mTransform.rotation = Quaternion.Slerp(inst.mRotStart, inst.mRotEnd, k);
		if (k >= 1f)
		{
			inst.rotating = false;
		}
	}

	// How far along (0..1) a move or rotation of the given distance is after dt more seconds:
	// over a fixed time when interpolated, else at a speed that accelerates up to the max.
	static float Progress(MoveObjectType type, float interpolateTime, float acceleration, float maxSpeed, float distance, float dt,
		ref float time, ref float speed, ref float travelled)
	{
		if (type == MoveObjectType.Interpolate)
		{
			time += dt;
			return interpolateTime > 0f ? Mathf.Clamp01(time / interpolateTime) : 1f;
		}
		speed += acceleration * dt;
		if (maxSpeed > 0f)
		{
			speed = Mathf.Min(speed, maxSpeed);
		}
		travelled += speed * dt;
		return distance > 0f ? Mathf.Clamp01(travelled / distance) : 1f;
	}
}
