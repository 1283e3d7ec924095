using UnityEngine;
using Parse;

// A world as listed in the browsers: where its file is, how it shows and how it loads.
public class WorldInfo {
	public enum PrecacheState {
		NotPrecached,
		Loading,
		Precached,
	}

	public string name;
	public string description;
	public string author;
	public string previewImgFile;
	public string objectId;
	public bool showInMainMenu;
	public bool hasLeaderboards;
	// Load from the preloaded "<name>_optimized" definition plus its scene. Nothing sets it, so
	// every world loads from its XML.
	public bool optimizedLoad;
	// Below 0 = no rating.
	public float rating = -1f;
	public int version;
	public ParseFile file;
	public LocalFile localFile = new LocalFile();
	// Per-platform data (WorldInfoDetails_DRMFree on the DRM-free platform).
	public object platformDetails;
	public Texture2D previewTexture;
	// Used instead of the file when set.
	public WorldSaveData cachedWorldData;
	public ItemID requiredItemID = ItemID.Undefined;
	public PrecacheState precacheMetadataState;

	public bool IsBuiltInWorld() {
		return localFile.folder == GameState.BUILTIN_WORLD_DIR;
	}
}
