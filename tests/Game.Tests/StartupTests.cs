/*
 * Checks startup sign-in through Play runs that share one Play instance: a sign-in reaches the
 * main menu and is still in effect on the next run, and a missing password leaves the user signed
 * out.
 */
using Xunit;

public class StartupTests
{
	const string MainMenu = "[screen_Launch] Play | Configure Ship | Level Editor | Browse User Worlds | Options | Quit";

	[Fact]
	public void SignInReachesTheMainMenuAndIsRememberedOnTheNextStart()
	{
		using (Play play = new Play())
		{
			string first = play.Run(Play.SignIn + "show");
			Assert.Contains("state: GS_LaunchScreen", first);
			Assert.Contains(MainMenu, first);
			Assert.Contains("Signed in as alice", first);

			// Same Play instance, so no login screen here means the earlier sign-in carried over.
			string second = play.Run("frames 300; show");
			Assert.DoesNotContain("[loginScreen]", second);
			Assert.Contains("Signed in as alice", second);
		}
	}

	[Fact]
	public void AnEmptyPasswordShowsTheErrorAndCancelCarriesOnSignedOut()
	{
		using (Play play = new Play())
		{
			// Only a username is entered before OK, which triggers the required-field error.
			string output = play.Run("frames 60; input username bob; click loginOkButton; frames 30; show; click loginCancelButton; frames 300; show");
			Assert.Contains("[loginScreen] bob | OK | Cancel | username/password required", output);
			Assert.Contains(MainMenu, output);
			Assert.Contains("Not Signed in.", output);
		}
	}
}
