using Xunit;

// Daily leaderboards of Basic: scores submitted at game over, ranks, and the leaderboard screen.
public class LeaderboardTests
{
	// Runs of Basic that crash into a building: 197 points (after 400 frames) and 173 (after 200).
	const string Crash197 = "frames 400; key LeftArrow 10; key RightArrow 30; frames 900; show; ";
	const string Crash173 = "frames 200; key LeftArrow 10; key RightArrow 30; frames 900; show; ";

	[Fact]
	public void TwoPlayersOnTheSameDayAreListedInOrderWithTheirRanks()
	{
		using (Play play = new Play())
		{
			// alice: 197, then a lower 176 that must not replace it.
			string alice = play.Run(Play.SignIn + Play.PlayBasic + Crash197 + "click PlayAgainBtn; " + Crash173);
			Assert.Contains("score: 197", alice);
			Assert.Contains("score: 176", alice);
			Assert.Contains("[screen_GameOver] 197 | Daily Rank: 1 |", alice);

			// bob (alice is still signed in at start: sign out and in again through Options): 173, second on the day.
			string bob = play.Run("frames 360; " + Play.SwitchToBob + Play.PlayBasic + Crash173 + "click leaderboardBtn; frames 30; show");
			Assert.Contains("[screen_GameOver] 173 | Daily Rank: 2 |", bob);
			Assert.Contains("[screen_Leaderboards] #1 | alice | 197 | #2 | bob | 173 | Back | Race The Sun | Your rank: #2  173", bob);
		}
	}

	[Fact]
	public void SignedOutTheGameOverShowsWhatThePlatformAnswers()
	{
		using (Play play = new Play())
		{
			string output = play.Run(Play.SignedOut + Play.PlayBasic + Crash197);
			Assert.Contains("[screen_GameOver] 197 | Failed to submit score:\nServer error |", output);
			Assert.DoesNotContain("Daily Rank", output);
		}
	}
}
