// Which worlds the world screen lists. Default keeps the current mode when passed to
// NGUIScreen_Worlds.EnableScreenWithMode.
public enum WorldBrowseMode {
	Default,
	BuiltIn,
	UserWorlds,
	LevelEditor,
}
