using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A round of Basic played from the launcher: Play → the Worlds screen → Play. Rows of the world run along
// +x, steering moves the ship across z; buildings of the first patterns stand at z -52.5 and +67.5.
public class RoundTests
{
	const string PlayBasic = Play.SignedOut + Play.PlayBasic;

	// The state lines that `show` printed, as (state, score, region, y, z, jumps, shields).
	static (string state, long score, int region, float y, float z, int jumps, int shields)[] States(string output)
	{
		return Regex.Matches(output, @"state: (\w+) score: (\d+) region: (\d+) x: \S+ y: (\S+) z: (\S+) jumps: (\d+) shields: (\d+)")
			.Select(m => (m.Groups[1].Value, long.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value),
				float.Parse(m.Groups[5].Value), int.Parse(m.Groups[6].Value), int.Parse(m.Groups[7].Value))).ToArray();
	}

	[Fact]
	public void TheShipScoresSteersPausesAndCrashesIntoABuilding()
	{
		using (Play play = new Play())
		{
			string output = play.Run(PlayBasic + "frames 200; show; key LeftArrow 10; key Space 5; key RightArrow 30; show; "
				+ "key Escape; show; frames 60; show; click resumeButton; frames 600; show");
			var s = States(output);
			Assert.Equal(5, s.Length);
			Assert.Equal("GS_Playing", s[0].state);
			Assert.Equal(1, s[0].region);
			Assert.True(s[1].score > s[0].score, output);
			Assert.True(s[1].z < -20f, output);			// Left, then Right for longer: the ship moved across
			Assert.Contains("Resume | Camera", output);
			Assert.Equal(s[2], s[3]);					// paused: nothing moves, the score stands
			Assert.Equal("GS_GameOver", s[4].state);
			Assert.Contains("Method of death: \nCrashed into a building", output);
		}
	}

	[Fact]
	public void TheScreenshotKeyWritesAPngOfTheScreensSize()
	{
		using (Play play = new Play())
		{
			// F12 writes to Documents/RaceTheSun_Screenshots under HOME (the data folder).
			Directory.CreateDirectory(Path.Combine(play.DataDir, "Documents"));
			play.Run(PlayBasic + "frames 200; key F12; frames 2");
			string shot = Assert.Single(Directory.GetFiles(Path.Combine(play.DataDir, "Documents", "RaceTheSun_Screenshots"), "*.png"));
			Assert.Equal((1280, 720), Play.PngSize(shot));
		}
	}

	[Fact]
	public void PickupsDoWhatThePlayerSays()
	{
		using (Play play = new Play())
		{
			// Straight down the middle: coins (+100 each), a boost, then a jump charge that Space spends.
			string output = play.Run(PlayBasic + "frames 1000; show; frames 20; show; frames 380; show; key Space; frames 20; show");
			var s = States(output);
			Assert.Contains("| 100", output);
			Assert.Contains("Daylight Extended!", output);
			Assert.Equal(1, s[2].jumps);
			Assert.Equal(0, s[3].jumps);
			Assert.True(s[3].y > 20f, output);

			// Across to z -90: a shield, then into a building, which the shield survives (the ship is lifted clear).
			output = play.Run(PlayBasic + "frames 200; key RightArrow 33; frames 600; show; key LeftArrow 14; frames 300; show");
			s = States(output);
			Assert.Equal(1, s[0].shields);
			Assert.Equal(("GS_Playing", 0), (s[1].state, s[1].shields));
			Assert.True(s[1].y > 20f, output);

			// At z -118 a region warp holds the ship, then takes it on to the start of the next region: the
			// perfect-region bonus and almost no distance points (flying there would earn over 100).
			output = play.Run(PlayBasic + "frames 200; key RightArrow 44; frames 1300; show; frames 200; show");
			s = States(output);
			Assert.Equal(s[0].region + 1, s[1].region);
			Assert.InRange(s[1].score - s[0].score, 1000, 1050);

			// Apocalypse (level 9 by the cheat): the Pain pickup at z 30 is taken; it slows the ship and reduces the multiplier.
			output = play.Run(Play.SignedOut + "click modeList/4; frames 5; key L+U; input inputBox 9; click okButton; frames 2; click okButton; "
				+ "click optionsBackBtn; frames 3; click modeList/0; frames 30; click nextWorldBtn; frames 30; click buttonGrid/0; "
				+ "frames 200; key LeftArrow 11; frames 190; show; frames 30; show; frames 30; show; find Pain(Clone)");
			s = States(output);
			Assert.Contains("| 2 | MULTIPLIER REDUCED!", output);
			Assert.True(s[2].score - s[1].score < (s[1].score - s[0].score) * 2 / 3, output);
			Assert.DoesNotContain("(2167.5, 3.0, 30.0)", output);
		}
	}
}
