// Where a world file lives: folder, and name without ".xml".
public class LocalFile {
	public string name;
	public string folder;
}
