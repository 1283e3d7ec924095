// Start parameters for a round: a start region, a forced pattern, and for editor test runs the
// world file to reopen in the editor afterwards.
public class GameEnvironmentOverride {
	public int startStageIndex = 0;
	// -1 = no forced pattern.
	public int patternIndex = -1;
	// Non-null = return to the editor with this file after the run.
	public string fileName;
	public string filePath;
	public WorldEditor.WorldEditorState returnToEditModeEditorState;
}
