using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Leaderboard screen for one world's daily board, as the platform serves it: pages of PAGE_SIZE
/// rows {ranklabel, username, score} and the player's own rank.
/// </summary>
public class NGUIScreen_Leaderboards : NGUIScreen_Base
{
	const int PAGE_SIZE = 10;

	public UILabel titleLabel;
	public UILabel statusLabel;
	public UILabel rankLabel;
	public NGUI_ListPopulator scoreList;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject backButton;

	WorldInfo world;
	int page;
	bool lastPageFull;
	int loadCount;

	public IEnumerator TryInitWithWorld(WorldInfo w)
	{
		// Scores and ranks need a signed-in user and the server's date.
		if (!Platform.IsSignedInAndConnected()) {
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Error", true), "Sign in to view the leaderboards.");
			yield break;
		}
		world = w;
		page = 0;
		titleLabel.text = w.name;
		EnableScreen();
		yield return StartCoroutine(LoadPage());
	}

	public override void OnEnable()
	{
		base.OnEnable();
		UIEventListener.Get(prevButton).onClick = delegate(GameObject go) { BrowseLeft(); };
		UIEventListener.Get(nextButton).onClick = delegate(GameObject go) { BrowseRight(); };
		UIEventListener.Get(backButton).onClick = delegate(GameObject go) { OnScreenExit(); };
	}

	public override void BrowseLeft()
	{
		if (page == 0) return;
		page--;
		StartCoroutine(LoadPage());
	}

	public override void BrowseRight()
	{
		if (!lastPageFull) return;
		page++;
		StartCoroutine(LoadPage());
	}

	IEnumerator LoadPage()
	{
		// A newer load replaces this one; the platform drops the older download.
		int load = ++loadCount;
		statusLabel.text = "Loading...";
		rankLabel.text = string.Empty;
		scoreList.SetListData(new List<Hashtable>());

		bool done = false;
		List<Hashtable> rows = null;
		string error = null;
		// Ranks are 1-based and the range is inclusive.
		int first = page * PAGE_SIZE + 1;
		Platform.DownloadScores(world, LeaderboardType.Daily, first, first + PAGE_SIZE - 1, LeaderboardFilter.Global,
			delegate(List<Hashtable> r) { rows = r; done = true; },
			delegate(string e) { error = e; done = true; });
		while (!done) {
			if (load != loadCount) yield break;
			yield return null;
		}

		if (error != null) {
			statusLabel.text = error;
			lastPageFull = false;
			yield break;
		}
		lastPageFull = rows.Count == PAGE_SIZE;
		statusLabel.text = rows.Count == 0 ? "No scores yet." : string.Empty;
		scoreList.SetListData(rows);
		scoreList.SetupKeys();
		prevButton.SetActive(page > 0);
		nextButton.SetActive(lastPageFull);

		yield return StartCoroutine(Platform.GetRank(world, LeaderboardType.Daily, delegate(int rank, long score) {
			rankLabel.text = rank > 0 ? "Your rank: #" + rank + "  " + score.ToString("n0") : string.Empty;
		}));
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return backButton;
	}

	// Time left in today's world as h:mm:ss; false while it is unknown.
	public static bool GetCountdownText(out string text)
	{
		text = string.Empty;
		GameState game = GameState.Instance();
		if (!game) return false;
		long ms = game.GetWorldTimeLeftMS();
		if (ms < 0) return false;
		System.TimeSpan t = System.TimeSpan.FromMilliseconds(ms);
		text = string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
		return true;
	}
}
