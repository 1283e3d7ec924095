/// <summary>
/// Kinds of hint: steering, jumping and avoiding clouds.
/// </summary>
public enum HintType {
	Steer,
	Jump,
	AvoidClouds,
}
