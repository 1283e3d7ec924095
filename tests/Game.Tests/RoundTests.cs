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
			// The crash is head-on while steering left (into the building at z +67.5).
			string output = play.Run(PlayBasic + "frames 60; show; frames 140; show; key LeftArrow 10; key Space 5; key RightArrow 30; show; "
				+ "key Escape; show; frames 60; show; click resumeButton; frames 108; key LeftArrow 100; frames 300; show");
			var s = States(output).Skip(1).ToArray();
			Assert.Equal(5, s.Length);
			Assert.Equal("GS_Playing", s[0].state);
			Assert.Equal(1, s[0].region);
			// The HUD shows once the ship is under way, with the steer hint in the first rounds.
			string[] shows = Play.Shows(output);
			Assert.DoesNotContain("[gameHUD]", shows[0]);
			Assert.Contains("| Left/Right To Steer", shows[1]);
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
	public void PickupsWaitForTheirUnlocksAndDoWhatThePlayerSays()
	{
		using (Play play = new Play())
		{
			// Level 1, straight down the middle: coins (+100 each); the boosts, jumps, shields and warps of the
			// patterns are not placed before their unlocks.
			string output = play.Run(PlayBasic + "frames 1000; show; find Boost(Clone); find Jump(Clone); find Shield(Clone); find Warp(Clone)");
			Assert.Contains("| 100", output);
			Assert.Equal(0, States(output)[0].jumps);
			Assert.DoesNotMatch(@"found \w+\(Clone\)", output);

			// Level 3 (Speed Boost at 2, Jump at 3), the same way: a boost, then a jump charge that Space spends.
			output = play.Run(Play.SignedOut + Play.ToLevel(3) + Play.PlayBasic + "frames 550; show; frames 350; show; key Space; frames 20; show");
			var s = States(output);
			Assert.Contains("Daylight Extended!", output);
			Assert.Equal(1, s[1].jumps);
			Assert.Equal(0, s[2].jumps);
			Assert.True(s[2].y > 20f, output);

			// Level 7, across to z -90: a shield, then into a building, which the shield survives (the ship is lifted clear).
			output = play.Run(Play.SignedOut + Play.ToLevel(7) + Play.PlayBasic + "frames 200; key RightArrow 33; frames 600; show; key LeftArrow 14; frames 300; show");
			s = States(output);
			Assert.Equal(1, s[0].shields);
			Assert.Equal(("GS_Playing", 0), (s[1].state, s[1].shields));
			Assert.True(s[1].y > 20f, output);

			// Apocalypse (level 9): the Pain pickup at z 30 is taken; it slows the ship and reduces the multiplier.
			output = play.Run(Play.SignedOut + Play.ToLevel(9) + "click modeList/0; frames 30; click nextWorldBtn; frames 30; click buttonGrid/0; "
				+ "frames 200; key LeftArrow 11; frames 190; show; frames 30; show; frames 30; show; find Pain(Clone)");
			s = States(output);
			Assert.Contains("| 2 | MULTIPLIER REDUCED!", output);
			Assert.True(s[2].score - s[1].score < (s[1].score - s[0].score) * 2 / 3, output);
			Assert.DoesNotContain("(2167.5, 3.0, 30.0)", output);

			// Level 13, at z -118: a region warp holds the ship, then takes it on to the start of the next region:
			// the perfect-region bonus (1,000 at the starting multiplier 3) and almost no distance points.
			output = play.Run(Play.SignedOut + Play.ToLevel(13) + Play.PlayBasic + "frames 200; key RightArrow 44; frames 1300; show; frames 100; show");
			s = States(output);
			Assert.Equal(s[0].region + 1, s[1].region);
			Assert.InRange(s[1].score - s[0].score, 3000, 3050);
		}
		using (Play play = new Play())
		{
			// Level 11 (straight from level 1): the ship flies into a cloud, with the hint the first time; the clouds
			// objective counts it.
			string output = play.Run(Play.SignedOut + Play.ToLevel(11) + Play.PlayBasic + "frames 600; show; key RightArrow 20; frames 600; show");
			Assert.Contains("| Avoid The Shadows!", output);
			Assert.Contains("Fly through 5 clouds | 1 / 5", output);
		}
	}
}
