// Axes a move/rotation offset is applied in. Without a target object the offset is always World.
public enum OffsetSpace
{
	World,
	Local
}
