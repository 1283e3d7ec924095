/// <summary>
/// Game phases: uninitialized, launch screen, playing, game over and edit mode.
/// </summary>
public enum CurrentGameState {
	GS_Unititialized,
	GS_LaunchScreen,
	GS_Playing,
	GS_GameOver,
	GS_EditMode,
}
