// A world whose file is on this machine (built-in modes, the user's own worlds).
public class LocalWorldData : WorldInfo {
	// Nothing reads editable or builtInMode (names guessed from the values passed): editable is
	// true except for the Void worlds, builtInMode only for the built-in play modes. Built-in
	// worlds load from their XML, so optimizedLoad stays false.
	public LocalWorldData(string displayName, string description, string fileName, string folder, bool showInMainMenu, bool editable, bool hasLeaderboards, ItemID requiredItemID = ItemID.Undefined, bool builtInMode = true) {
		name = displayName;
		this.description = description;
		localFile = new LocalFile { name = fileName, folder = folder };
		this.showInMainMenu = showInMainMenu;
		this.hasLeaderboards = hasLeaderboards;
		this.requiredItemID = requiredItemID;
	}
}
