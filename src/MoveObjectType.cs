// How MovementManager reaches the goal: over a fixed time, or speeding up to a maximum speed.
public enum MoveObjectType
{
	Interpolate,
	Accelerate
}
