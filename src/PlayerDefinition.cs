/*
 * Ship tuning defaults per world; XML deserialization leaves a field at the value set here when
 * the world file omits it.
 */
using System;

// Per-world ship tuning (WorldDefinition.playerDef).
[Serializable]
public class PlayerDefinition {
	public float maxSpeed = 300f;
	public float acceleration = 100f;
	public float strafeAccel = 600f;
	public float maxStrafeSpeed = 150f;
	public float strafeBrakeFriction = 5f;
	public float playerScale = 1f;
	public float floatHeight = 2f;
	public Vector3Serialized cameraOffset = new Vector3Serialized { y = 5f, z = -20f };
	public Vector3Serialized cameraRotation = new Vector3Serialized { x = 10f };
}
