/*
 * Tests the Options screen by starting a fresh launcher for each test and checking the "show"
 * replies. They cover settings that outlast a restart through the saved prefs file, signing out
 * and in, a typed cheat code, and resetting progress behind a confirmation dialog.
 */
using System.IO;
using Xunit;

public class OptionsTests
{
	/// <summary>
	/// modeList/4 is the main menu's Options entry, as in Play.SwitchToBob.
	/// </summary>
	const string SignedOutToOptions = Play.SignedOut + "click modeList/4; frames 5; ";
	const string SignInToOptions = Play.SignIn + "click modeList/4; frames 5; ";

	[Fact]
	public void VolumeRebindingAndDisplaySurviveARestart()
	{
		using (Play play = new Play())
		{
			// Rebinding Action: the next key pressed becomes the binding; Escape then frees the back button.
			play.Run(SignedOutToOptions + "input musicVolume 0.3; click inputButtonList/0/btn_0; frames 2; key J; key Escape; frames 3; "
				+ "click resolutionNext; click fullscreenCheck; click optionsBackBtn; frames 3");
			// A save holding send_stats 1 turns analytics on when the options are saved.
			string prefs = Path.Combine(play.DataDir, "playerprefs.json");
			// The replacement only matches the exact spacing written in the prefs file; without a
			// match the file stays as it was.
			File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"send_stats\": 0", "\"send_stats\": 1"));
			// This run shows the screen before leaving, so the values seen are those loaded from
			// the first run's save.
			string second = play.Run(SignedOutToOptions + "show; click optionsBackBtn; frames 3");
			Assert.Contains("musicVolume 0.30 | fxVolume 1.00", second);
			Assert.Contains("| Jump | J | Select |", second);
			// One resolutionNext click from the default gives 1600x900.
			Assert.Contains("[screen_Options] Sign In | Reset Progress | 1600x900 |", second);
			Assert.Contains("fullscreenCheck on", second);
			Assert.Contains("Controller Detected: None", second);
			Assert.Contains("Anonymous statistics enabled.", second);
		}
	}

	[Fact]
	public void SignOutThenSignInChangesTheStatusLine()
	{
		using (Play play = new Play())
		{
			// Three replies: signed in at start, after Sign Out, and after signing in again
			// through the login dialog.
			string[] shows = Play.Shows(play.Run(SignInToOptions + "show; click LogInOutButton; frames 3; show; "
				+ "click LogInOutButton; frames 2; input username alice; input password secret; click loginOkButton; frames 30; show"));
			Assert.Contains("Signed in as alice.", shows[0]);
			Assert.Contains("[screen_Options] Sign Out |", shows[0]);
			Assert.Contains("Not Signed in.", shows[1]);
			Assert.Contains("[screen_Options] Sign In |", shows[1]);
			Assert.Contains("Signed in as alice.", shows[2]);
			Assert.Contains("[screen_Options] Sign Out |", shows[2]);
			Assert.DoesNotContain("[loginScreen]", shows[2]);
		}
	}

	[Fact]
	public void TheLoveCodeForcesALevelUp()
	{
		// Typing L, O, V, E on the Options screen raises level 1 to 2.
		using (Play play = new Play())
			Assert.StartsWith("GS_LaunchScreen level: 2", Play.Shows(play.Run(SignedOutToOptions + "key L; key O; key V; key E; frames 2; show"))[0]);
	}

	[Fact]
	public void ResetProgressAsksFirstThenSetsTheLevelBackToOne()
	{
		using (Play play = new Play())
		{
			// L+U is the level cheat; Escape under the question must not leave the screen beneath it.
			string[] shows = Play.Shows(play.Run(SignedOutToOptions + "key L+U; input inputBox 7; click okButton; frames 2; click okButton; "
				+ "click ResetButton; key Escape; frames 2; show; click okButton; frames 5; show"));
			// After Escape the dialog is still open over Options, and the cheat's level 7 still
			// holds.
			Assert.StartsWith("GS_LaunchScreen level: 7", shows[0]);
			Assert.Contains("[genericDialog] Reset Progress |", shows[0]);
			Assert.Contains("[screen_Options]", shows[0]);
			Assert.StartsWith("GS_LaunchScreen level: 1", shows[1]);
			// A new start still reads level 1, so the reset was saved.
			Assert.StartsWith("GS_LaunchScreen level: 1", Play.Shows(play.Run(Play.SignedOut + "show"))[0]);
		}
	}
}
