/*
 * Runs the launcher with its web requests answered from local files, covering the news list, the
 * version check and a portal trip. Serve writes a file under the test's data folder and sets
 * WWW_URL_MAP in the Play's Env. Each later Run of that Play passes Env on, so Serve has to come
 * before the Run it is meant for.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class ServicesTests
{
	// Serves the studio's web servers from a folder under the test's data folder.
	static void Serve(Play play, string path, string text)
	{
		string file = Path.Combine(play.DataDir, "srv", path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
		// Both hosts map to the same folder, so only the file path tells the requests apart.
		// Calling Serve again resets the map and overwrites the file.
		play.Env["WWW_URL_MAP"] = "http://news.example=" + Path.Combine(play.DataDir, "srv") + ";http://studio.example=" + Path.Combine(play.DataDir, "srv");
	}

	[Fact]
	public void NewsFromAServedFileShowsItsHeadlinesAndWithoutAServerTheMenuSaysSo()
	{
		using (Play play = new Play())
		{
			// No file is served yet, so the news request fails and the menu says so.
			string offline = play.Run(Play.SignIn + "show");
			Assert.Contains("| Couldn't Load News. |", offline);

			Serve(play, "LatestNews/News.php", "<news><item id=\"1\"><title>Sunrise is out</title><description>A new world.</description><clickURL>http://store.example/sunrise</clickURL></item>"
				+ "<item id=\"2\"><title>Weekly event</title><description>Race the portal.</description></item></news>");
			// Clicks item 1 first, which has no clickURL, and then item 0, whose link is opened.
			string served = play.Run("frames 300; show; click latestNewsList/1; frames 5; click latestNewsList/0; frames 5");
			Assert.Contains("| Sunrise is out | A new world. | Weekly event | Race the portal. |", served);
			Assert.DoesNotContain("Couldn't Load News.", served);
			Assert.Contains("OpenURL: http://store.example/sunrise", served);
			Assert.DoesNotContain("OpenURL: \n", served);	// the item without a link does nothing
		}
	}

	[Fact]
	public void ANewerVersionNumberBringsUpTheStoreOfferAndTheSameOneCarriesOn()
	{
		using (Play play = new Play())
		{
			Serve(play, "Backend/GetGameVersion.php", "1.455");
			// When the served number is "1.455", the check finishes with no dialog.
			string same = play.Run(Play.SignIn + "show");
			Assert.Contains("Finished version check.", same);
			Assert.DoesNotContain("[genericDialog]", same);

			// Overwrites the same file, so the next start reads "1.5".
			Serve(play, "Backend/GetGameVersion.php", "1.5");
			string newer = play.Run("frames 300; show; click okButton; frames 5");
			Assert.Contains("[genericDialog] Update Available | A new version of the game is available. | OK | Cancel", newer);
			Assert.Contains("OpenURL: http://store.example/my-account", newer);
		}
	}

	[Fact]
	public void APortalTripReturnsToTheMasterWorldAtTheNextRegionWithTheScoreKept()
	{
		using (Play play = new Play())
		{
			// A development build: P enters the portal; the server names no world, so it is the local Void.
			play.Env["UNITY_DEVELOPMENT_BUILD"] = "1";
			string output = play.Run(Play.SignIn + Play.PlayBasic + "frames 300; show; key P 1; frames 120; show; frames 300; show");
			Assert.Contains("Couldn't load mod world: No workshop portal world info available", output);
			Assert.Contains("[userWorldMsgObj] The Void\nby Cylelin", output);
			// Three shows: before the portal, inside the portal world, and back in Basic.
			MatchCollection states = Regex.Matches(output, @"state: GS_Playing score: (\d+) region: (\d+)");
			Assert.Equal(3, states.Count);
			Assert.Equal("1", states[0].Groups[2].Value);
			// Cuts the output at the second show, so the messages that follow come from the return
			// trip.
			string back = output.Substring(states[1].Index);
			Assert.Contains("Entering game mode with overrideParms. Region: 1\nBasic", back);
			Assert.Contains("Returned from portal complete", back);
			Assert.Equal("2", states[2].Groups[2].Value);
			// The score goes on from the portal's: a new round's would hold only the 1000-point region bonus and a few points more.
			Assert.True(int.Parse(states[2].Groups[1].Value) - 1000 > int.Parse(states[1].Groups[1].Value));
		}
	}
}
