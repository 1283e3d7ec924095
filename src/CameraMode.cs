/// <summary>
/// Two camera views to pick from: Default and FirstPerson.
/// </summary>
public enum CameraMode {
	Default,
	FirstPerson,
}
