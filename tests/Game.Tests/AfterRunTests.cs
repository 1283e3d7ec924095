using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// After a run of Basic: the game-over screen, highscores, objectives and level-ups, unlocks, Configure Ship and
// the save. Steering right for 20 frames crashes early (region 1); for 30 frames the ship flies on for regions.
public class AfterRunTests
{
	const string ShortRun = "frames 200; key RightArrow 20; frames 400; ";
	const string LongRun = "frames 200; key RightArrow 30; frames 1500; ";
	const string ToShip = "click modeList/1; frames 5; show";

	static long Score(string show) => long.Parse(Regex.Match(show, @"score: (\d+)").Groups[1].Value);

	[Fact]
	public void GameOverCountsUpThenShowsHighscoresObjectivesAndALevelUp()
	{
		using (Play play = new Play())
		{
			string[] s = Play.Shows(play.Run(Play.SignedOut + Play.PlayBasic + "frames 200; key RightArrow 20; frames 200; show; frames 200; show; "
				// The second run passes the first one's score; its game over explains the objectives once, and waits for OK.
				+ "click PlayAgainBtn; frames 200; key RightArrow 30; frames 300; show; frames 1200; click highlightButton; frames 200; show; "
				+ "click PlayAgainBtn; frames 880; key RightArrow 30; frames 900; show; "
				+ "click PlayAgainBtn; " + ShortRun + "show; click HomeBtn; frames 60; show"));
			// Just after the crash the score counts up, and Play Again waits for the end of the sequence.
			Assert.StartsWith("GS_GameOver", s[0]);
			Assert.InRange(long.Parse(Regex.Match(s[0], @"\[screen_GameOver\] (\d+)").Groups[1].Value), 0, Score(s[0]) - 1);
			Assert.DoesNotContain("Play Again", s[0]);
			Assert.Contains("[screen_GameOver] " + Score(s[1]) + " |", s[1]);
			Assert.Contains("Crashed into a building | NEW HIGHSCORE", s[1]);
			Assert.Contains("Score 1,000 points in one run | " + Score(s[1]) + " / 1,000", s[1]);
			Assert.Contains("Level 1 | 0 / 2 XP | Play Again | Home", s[1]);

			// A better run: past the saved best, its in-world marker tells so; then a new highscore, and the finished
			// objective's XP; its slot gets a new objective.
			Assert.True(Score(s[2]) > Score(s[1]), s[2]);
			Assert.Contains("| New all-time highscore!", s[2]);
			Assert.True(Score(s[3]) > Score(s[1]), s[3]);
			Assert.Contains("NEW HIGHSCORE", s[3]);
			Assert.Contains("Travel 2,000 meters in one run | 0 / 2,000", s[3]);
			Assert.Contains("Level 1 | 1 / 2 XP", s[3]);
			Assert.DoesNotContain("LEVEL UP", s[3]);

			// Better again, and the new objective brings level 2 with its unlocks.
			Assert.True(Score(s[4]) > Score(s[3]), s[4]);
			Assert.Contains("NEW HIGHSCORE", s[4]);
			Assert.Contains("level: 2", s[4]);
			Assert.Contains("Level 2 | 0 / 2 XP | LEVEL UP! Unlocked: Score Multiplier, Speed Boost", s[4]);

			// A worse run is no highscore; Home returns to the main menu.
			Assert.True(Score(s[5]) < Score(s[4]), s[5]);
			Assert.DoesNotContain("NEW HIGHSCORE", s[5]);
			Assert.DoesNotContain("LEVEL UP", s[5]);
			Assert.StartsWith("GS_LaunchScreen", s[6]);
			Assert.Contains("[screen_Launch] Play |", s[6]);
		}
	}

	[Fact]
	public void AFirstRoundThatGainsThreeLevelsNamesEachLevelsUnlocks()
	{
		using (Play play = new Play())
		{
			// Far enough to finish all three objectives: 1 + 2 + 3 XP make levels 2, 3 and 4.
			string output = play.Run(Play.SignedOut + Play.PlayBasic + "frames 2000; key RightArrow 45; frames 600; show");
			Assert.Contains("Level 4 | 0 / 2 XP | LEVEL UP! Unlocked: Score Multiplier, Speed Boost\nLEVEL UP! Unlocked: Jump\nLEVEL UP! Unlocked: Magnet |", output);
		}
	}

	[Fact]
	public void ApocalypseUnlocksAtLevelNine()
	{
		using (Play play = new Play())
		{
			// The second world; Play does nothing while it is locked.
			string[] s = Play.Shows(play.Run(Play.SignedOut + "click modeList/0; frames 30; click nextWorldBtn; frames 30; click buttonGrid/0; frames 60; show; "
				+ "click worldsBackBtn; frames 3; " + Play.ToLevel(9) + "click modeList/0; frames 30; show; click buttonGrid/0; frames 100; show"));
			Assert.Contains("LOCKED | Unlocks at level 9. | LOCKED | Unlocks at level 18.", s[0]);
			Assert.StartsWith("GS_LaunchScreen", s[0]);
			Assert.Contains("Apocalypse | A mode that will truly test your skill! | LOCKED | Unlocks at level 18.", s[1]);
			Assert.StartsWith("GS_Playing", s[2]);
		}
	}

	[Fact]
	public void ConfigureShipFromTheGameOverAndTheProgressSurviveARestartAndResetClearsThem()
	{
		using (Play play = new Play())
		{
			string[] s = Play.Shows(play.Run(Play.SignedOut + Play.ToLevel(5) + Play.PlayBasic + ShortRun + "show; click configureShipBtn; frames 5; "
				+ "click abilitiesList/0; click badgesLeftScreen/availableBadgeList/0; frames 2; show; click playerBackBtn; frames 3; show"));
			long score = Score(s[0]);
			Assert.Contains("| Configure Ship |", s[0]);
			Assert.Contains("[screen_Player] Magnet | Pulls nearby pickups towards you. | EQUIPPED | LOCKED |", s[1]);
			Assert.Contains("| Badge 1 | ON WING |", s[1]);
			Assert.DoesNotContain("[screen_Player]", s[2]);
			Assert.StartsWith("GS_GameOver", s[2]);

			// Leaving the screen saved; a click on the row again unassigns.
			s = Play.Shows(play.Run(Play.SignedOut + ToShip + "; click abilitiesList/0; frames 2; show"));
			Assert.Contains("level: 5", s[0]);
			Assert.Contains("High Score | " + score + " |", s[0]);
			Assert.Contains("Magnet | Pulls nearby pickups towards you. | EQUIPPED |", s[0]);
			Assert.Contains("| Badge 1 | ON WING |", s[0]);
			Assert.Contains("Magnet | Pulls nearby pickups towards you. | LOCKED |", s[1]);

			// `reset` clears the data already loaded, so the save that leaving the screen makes keeps it cleared.
			s = Play.Shows(play.Run(Play.SignedOut + ToShip + "; click playerBackBtn; frames 3", "reset"));
			Assert.Contains("level: 1", s[0]);
			Assert.Contains("High Score | 0 | Rounds Played | 0 |", s[0]);
			s = Play.Shows(play.Run(Play.SignedOut + ToShip));
			Assert.Contains("level: 1", s[0]);
			Assert.Contains("High Score | 0 | Rounds Played | 0 |", s[0]);
		}
	}

	[Fact]
	public void TheDailyBestSurvivesARestart()
	{
		using (Play play = new Play())
		{
			// Signed in, the day is the server's; a lower run the next start must not replace today's best.
			play.Run(Play.SignIn + Play.PlayBasic + LongRun + "frames 300");
			// Two regions cleared: each region end takes back only that region's score, so the stat stays in 0..score.
			string saved = File.ReadAllText(Path.Combine(play.DataDir, "playerprefs.json"));
			Assert.InRange(long.Parse(Regex.Match(saved, "\"Score_Region\": *\"(-?\\d+)\"").Groups[1].Value), 0, long.Parse(Regex.Match(saved, "\"BasicHighscore\": *\"(\\d+)\"").Groups[1].Value));
			play.Run("frames 360; " + Play.PlayBasic + ShortRun + "click highlightButton; frames 300");
			string prefs = File.ReadAllText(Path.Combine(play.DataDir, "playerprefs.json"));
			Assert.Equal(Regex.Match(prefs, "\"BasicHighscore\": *\"(\\d+)\"").Groups[1].Value, Regex.Match(prefs, "\"BasicDailyHighscore\": *\"(\\d+)\"").Groups[1].Value);
			Assert.NotEqual("0", Regex.Match(prefs, "\"BasicDailyHighscore\": *\"(\\d+)\"").Groups[1].Value);
		}
	}
}
