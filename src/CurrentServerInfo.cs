using System;

/// <summary>
/// Result of the "get_current_server_info" cloud function.
/// </summary>
public class CurrentServerInfo
{
	public long dateCode;			// days since 1970
	public long dateTimeLeft;		// ms left in today's world
	public int leaderboardDailyCount;
	public int leaderboardIndex;
	public ModWorldData portalWorld;	// null when the server sent none
	public DateTime currentLeaderboardDate;
}

public delegate void OnServerInfoFetched(CurrentServerInfo info);

public delegate void OnServerInfoFailedDelegate(string reason);
