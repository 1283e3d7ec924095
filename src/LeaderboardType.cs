/// <summary>
/// Leaderboard period (none, daily, all-time) and scope (global or friends).
/// </summary>
public enum LeaderboardType
{
	None,
	Daily,
	AllTime
}

public enum LeaderboardFilter
{
	Global,
	Friends
}
