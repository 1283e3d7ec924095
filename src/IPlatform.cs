/// <summary>
/// Declares the platform services the game calls: initialization and sign-in, leaderboards, stats,
/// local and cloud saves, user-made worlds, and item ownership. Callers see each capability only
/// through these signatures. Work that may take time either returns an IEnumerator for the caller
/// to step through or reports back through callbacks. Failures arrive as strings passed to the
/// failure callbacks.
/// </summary>
public interface IPlatform
{
    void Init();
    bool IsInitialized();
    /// <summary>
    /// Returns a nullable bool, so implementations can return null as well as true or false, unlike
    /// the plain bool on the next line.
    /// </summary>
    bool? IsSignedIn();
    bool IsSignedInAndConnected();
    /// <summary>
    /// Sign-in hands back no result itself, so callers must check the sign-in queries after
    /// stepping it to completion.
    /// </summary>
    System.Collections.IEnumerator SignIn();
    void SignOut();
    void Shutdown();

    bool SupportsWorkshop();
    bool TestedLocalImport();
    bool SupportsLatestNews();

    int GetDailyLeaderboardHistoryCount();
    void SetLeaderboardDailyIndex(int index);
	/// <summary>
	/// Returns void and delivers its results only through the callbacks: one list of Hashtable rows
	/// on success, or a message string on failure.
	/// </summary>
	void DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, System.Action<System.Collections.Generic.List<System.Collections.Hashtable>> OnComplete, System.Action<string> OnFail);
    void CancelScoreAndAvatarDownload();
    bool VisitUGCItemHomepage(WorldInfo info);
    /// <summary>
    /// The rank arrives through the callback as an int paired with a long, rather than as a return
    /// value.
    /// </summary>
    System.Collections.IEnumerator GetRank(WorldInfo info, LeaderboardType type, System.Action<int, long> OnComplete);
	/// <summary>
	/// Takes separate callbacks for submission finishing and for a calculated rank, so an
	/// implementation can report the two separately.
	/// </summary>
	System.Collections.IEnumerator SubmitScore(WorldInfo forWorld, long score, System.Action OnCompleteSubmit, System.Action<int> OnCalculatedRank, System.Action<string> OnFail);
    string GetDailySuffix();
    string GetAllTimeSuffix();

    bool HasFriendsList();

    System.Collections.IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed);

    /// <summary>
    /// The bool return tells whether a value was read, and the out parameter must be assigned on
    /// every path by any implementation.
    /// </summary>
    bool GetStat(string statName, out int stat);
    bool SetStat(string statName, int stat, bool unlockAchievements);
    void StatsPostLoad(PlayerCurrentStats stats);
    bool StoreStats();

    System.Collections.IEnumerator DeleteCloudSave(System.Action onComplete, System.Action<string> onFailed);
    /// <summary>
    /// The local save and load methods take only a completion callback, while the online ones also
    /// take a failure callback with a message.
    /// </summary>
    System.Collections.IEnumerator DoSaveLocal(System.Collections.Generic.Dictionary<string, object> data, System.Action onComplete);
    System.Collections.IEnumerator DoSaveOnline(System.Collections.Generic.Dictionary<string, object> data, bool forceLocalVersion, System.Action onComplete, System.Action<string> onFailed);
    System.Collections.IEnumerator DoLoadLocal(System.Action<SaveGame.SaveKeyValue[]> onComplete);
    System.Collections.IEnumerator DoLoadOnline(System.Action<SaveGame.SaveKeyValue[]> onComplete, System.Action<string> onFailed);

    bool CloudFileExists(string fileName);
    /// <summary>
    /// The object read from the cloud comes back through the out parameter, with the bool return
    /// reporting whether the read worked.
    /// </summary>
    bool DownloadFromCloud(string fileName, out object data);

    bool SupportsSaveToCloud();
    bool SaveToCloud(string fileName, object data);
    bool SaveBytesToCloud(string fileName, byte[] bytes);

    int GetLocalFilesNotOnCloudCount();
    void SaveLocalFilesNotOnCloud();

	/// <summary>
	/// The params array lets callers pass any number of extra details, including none.
	/// </summary>
	System.Collections.IEnumerator PublishCloudFile(string fileName, params object[] details);
    bool DeleteCloudFile(string fileName);
    string GetCloudDirectory();

    System.Collections.IEnumerator SubmitUserVote(bool vote);

    System.Collections.IEnumerator SubmitUserRating(WorldInfo info, float rating);

    string[] GetTags();
    System.Collections.Generic.List<WorldInfo> GetLocalUserUGCLevelInfo();
    System.Collections.IEnumerator UnsubscribeFromLevel(WorldInfo info, System.Action<WorldInfo> onComplete, System.Action onFail);
    System.Collections.IEnumerator DownloadAndPlayUGCLevel(WorldInfo info, System.Action onSuccess, System.Action onFail);
    System.Collections.IEnumerator DuplicateUGCLevel(WorldInfo world, string targetFileName, System.Action OnComplete, System.Action OnFail);
    void DownloadUGCWorldInfos(WorldBrowseMode mode, System.Action<WorldInfo> onWorldInfoFetched);
    /// <summary>
    /// The completion callback defaults to null, so callers may omit it, and implementations must
    /// allow for it being absent.
    /// </summary>
    System.Collections.IEnumerator PrecacheWorldInfoDetails(WorldInfo info, System.Action<WorldInfo> onComplete = null);
    void UnloadWorldInfoDetails(WorldInfo info);
    UnityEngine.Texture2D GetPreviewImageForWorld(WorldInfo info);
    System.Collections.IEnumerator DownloadPortalLevel();
    WorldInfo GetPortalLevelInfo();


    string GetStatusMessage();
	System.Collections.Generic.List<System.Collections.Hashtable> GetButtonDataForWorldInfo(WorldInfo worldInfo, WorldBrowseMode screenMode);

	string GetUsername();
    string GetWorldPlayedSaveKey(WorldInfo info);
    string GetDLCHintFromFile(string fileName);
    System.Collections.IEnumerator QueryDLCInfo();
	ItemOwnershipState GetItemOwnershipStatus(string itemCommonID);
    
    /// <summary>
    /// Returns void and takes no callback, so the outcome of a purchase is not reported through
    /// this member.
    /// </summary>
    void InitiateIAPPurchase(string itemID);
}
