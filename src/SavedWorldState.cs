// Where to return after a portal world: the master world and the region reached in it.
public class SavedWorldState {
	public int region;
	public WorldInfo worldInfo;
}
