// Which object a GameObjectLink points at. Values run 0..n-1 (the editor picks by position).
public enum GameObjectType
{
	EventSource,
	MainCamera,
	Player,
	NamedObject
}
