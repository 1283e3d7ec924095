using System.IO;
using UnityEngine;

public static class GameUtilities {
	public static bool WorldIsUnlocked(WorldInfo world) {
		GameState gs = GameState.Instance();
		return world.requiredItemID == ItemID.Undefined || gs.mStatsLogic.IsItemUnlocked(gs.mStats, world.requiredItemID);
	}

	// Characters no world file name may have on any platform; '.' too, since the editor cuts
	// names at the first '.'.
	const string BadFileNameChars = "\\/:*?\"<>|.";

	/// <summary>
	/// Checks a name typed for a new user world (saved as USER_WORLD_DIR/name.xml). On failure the
	/// error text is for the input dialog.
	/// </summary>
	public static bool ValidateFileName(string name, out string error) {
		error = string.Empty;
		if (name == null || name.Trim().Length == 0) {
			error = "Please enter a file name.";
		}
		else if (name.IndexOfAny(BadFileNameChars.ToCharArray()) >= 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
			error = "A file name can't contain any of these characters: " + BadFileNameChars;
		}
		else if (File.Exists(Path.Combine(GameState.USER_WORLD_DIR, name + ".xml"))) {
			error = "A world with that file name already exists.";
		}
		return error.Length == 0;
	}

	// Writes a blank preview image for a new user world, where the editor later saves the real
	// one (USER_WORLD_DIR/name.png, the same size).
	public static void SaveDefaultTexture(string fileName) {
		Texture2D tex = new Texture2D(800, 600);
		File.WriteAllBytes(Path.Combine(GameState.USER_WORLD_DIR, fileName + ".png"), tex.EncodeToPNG());
	}
}
