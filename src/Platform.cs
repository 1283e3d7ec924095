using Parse;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Platform services class which exposes methods for getting services 
/// agnostic of the active Platform.
/// </summary>
public static class Platform {
    /// <summary>
    /// Holds the backend for the session. It stays null until SetPlatform is called. Every member
    /// below except IsInitialized uses it without a null check, so calling any of them first throws
    /// a NullReferenceException.
    /// </summary>
    private static IPlatform _platform;

    /// <summary>
    /// Set the active platform for this session.
    /// </summary>
    /// <param name="instance">The platform implementation to use.</param>
    public static void SetPlatform(IPlatform instance) {
        // Replaces any earlier backend with no checks and no call to Shutdown on the old one.
        // Passing null puts the class back into its unset state, where only IsInitialized can be
        // called.
        _platform = instance;
    }

    /// <summary>
    /// Function to return the active platform being used. This can
    /// be useful for testing which platform is enabled.
    /// </summary>
    /// <returns>Returns a Type describing the active platform.</returns>
    public static System.Type GetPlatformType() {
        // Gives the runtime type of the backend, not the declared IPlatform type, so callers can
        // compare it against a concrete platform class. This throws if no platform has been set.
        return _platform.GetType();
    }

    /// <summary>
    /// Function to request to the active platform to start its initialization. 
    /// </summary>
    public static void Init() {
        // Only asks the backend to start. Initialization may finish later, so poll IsInitialized
        // rather than assuming it is ready when this returns.
        _platform.Init();
    }

    /// <summary>
    /// Function to return if the active platform has been fully initialized. 
    /// </summary>
    public static bool IsInitialized() {
        // This is the only member that checks for a missing backend. It returns false before
        // SetPlatform, so it can be polled from startup code.
        return _platform == null ? false : _platform.IsInitialized();
    }

    /// <summary>
    /// Funciton to return if the user is signed in on the active platform.
    /// </summary>
    public static bool? IsSignedIn() {
        // The nullable result comes straight from the backend. Callers need to handle null
        // separately from false.
        return _platform.IsSignedIn();
    }

    /// <summary>
    /// Function to return if the active platform is currently signed in and connected to the network. If both of these are not true, this will return false.
    /// </summary>
    public static bool IsSignedInAndConnected() {
        return _platform.IsSignedInAndConnected();
    }

    /// <summary>
    /// Request to the active platform to sign in for this session.
    /// </summary>
    public static IEnumerator SignIn() {
        // Every coroutine wrapper follows this pattern. The backend must also be a MonoBehaviour,
        // because the `as` cast gives null otherwise and StartCoroutine then throws. The inner
        // routine runs on the backend's object, so it stops if that object is disabled or
        // destroyed. Yielding the returned Coroutine keeps this wrapper suspended until the inner
        // routine ends. The caller must start this wrapper with StartCoroutine itself, because
        // simply calling it runs nothing.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.SignIn());
    }

    /// <summary>
    /// Request to the active platform to sign out.
    /// </summary>
    public static void SignOut() {
        _platform.SignOut();
    }

    /// <summary>
    /// Request to the active platform to begin shutdown.
    /// </summary>
    public static void Shutdown() {
        _platform.Shutdown();
    }

    /// <summary>
    /// Function to return if the active platform supports interacting with our online services such as the workshop.
    /// </summary>
    public static bool SupportsWorkshop() {
        return _platform.SupportsWorkshop();
    }

    /// <summary>
    /// Function to return if the active platform has been tested with the Local Import on PC.
    /// </summary>
    public static bool TestedLocalImport() {
        return _platform.TestedLocalImport();
    }

    /// <summary>
    /// Function to return if the active platform has a way of checking for the project's latest news.
    /// </summary>
    public static bool SupportsLatestNews() {
        return _platform.SupportsLatestNews();
    }

    /// <summary>
    /// Function to return how many daily leaderboards exist on the active platform.
    /// </summary>
    public static int GetDailyLeaderboardHistoryCount() {
        // The count is taken from the backend each time it is called.
        return _platform.GetDailyLeaderboardHistoryCount();
    }

    /// <summary>
    /// Function to tell the platform which daily leaderboard is currently being used. 
    /// </summary>
    /// <param name="index">The date of the current leaderboard to use for submission.</param>
    public static void SetLeaderboardDailyIndex(int index) {
        // Sets which daily board later score submissions go to. It should be called before
        // SubmitScore when a daily board is meant.
        _platform.SetLeaderboardDailyIndex(index);
    }

    /// <summary>
    /// Function to ask for the rank of the currently logged in user on a specific leaderboard.
    /// </summary>
    /// <param name="info">The WorldInfo that the leaderboard belongs to.</param>
    /// <param name="type">The leaderboard type we're querying for.</param>
    /// <param name="OnComplete">Callback for when we get back the users rank and score.</param>
    public static IEnumerator GetRank(WorldInfo info, LeaderboardType type, System.Action<int, long> OnComplete) {
        // The rank and score reach the caller only through OnComplete, and only after this
        // coroutine has been started and has run. Nothing is returned directly.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.GetRank(info, type, OnComplete));
    }

    /// <summary>
    /// Function to ask for scores and users from a leaderboard given a start and end index.
    /// </summary>
    /// <param name="forWorld">The WorldInfo that the leaderboard belongs to.</param>
    /// <param name="type">The leaderboard type we're querying for.</param>
    /// <param name="startIndex">The starting rank index to download.</param>
    /// <param name="endIndex">The ending rank index to download.</param>
    /// <param name="OnComplete">Callback for when we download user rankings and scores.</param>
    /// <param name="OnFail">Callback for when failure occurs preventing us from downloading scores.</param>
    public static void DownloadScores(WorldInfo forWorld, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, System.Action<List<Hashtable>> OnComplete, System.Action<string> OnFail) {
        // The indexes and filter are passed on unchecked. Whether the range is inclusive, and what
        // happens when startIndex is greater than endIndex, depends on the backend. Results arrive
        // through the callbacks.
        _platform.DownloadScores(forWorld, type, startIndex, endIndex, filter, OnComplete, OnFail);
    }

    /// <summary>
    /// Used to cancel when the UI is no longer listening for score and profile pictures. This can aid in performance when the UI is telling us we no longer need the requests.
    /// </summary>
    public static void CancelScoreAndAvatarDownload() {
        // Lets UI that has stopped listening drop pending score and avatar requests. Callbacks
        // from earlier DownloadScores calls may still be pending, so handlers should tolerate
        // arriving after this call.
        _platform.CancelScoreAndAvatarDownload();
    }

    /// <summary>
    /// Function to submit a the users score for the given WorldInfo and return their new rank.
    /// </summary>
    /// <param name="forWorld">The World class the leaderboard reports for.</param>
    /// <param name="score">The score to report.</param>
    public static IEnumerator SubmitScore(WorldInfo forWorld, long score, System.Action OnCompleteSubmit, System.Action<int> onCalculatedRank, System.Action<string> OnFail) {
        // Completion and the new rank come through two separate callbacks. Callers should not
        // assume they arrive in a set order, or that both arrive.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.SubmitScore(forWorld, score, OnCompleteSubmit, onCalculatedRank, OnFail));
    }

    /// <summary>
    /// Function to return if the active platform has a way of getting the current users friends list.
    /// </summary>
    public static bool HasFriendsList() {
        return _platform.HasFriendsList();
    }

    /// <summary>
    /// Function to request current server info from the active platform. 
    /// </summary>
    /// <param name="infoFetched">Callback for when we have this information.</param>
    /// <param name="failed">Callback for when this request fails to complete.</param>
    public static IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed) {
        // Like the other wrappers, this only takes effect once it is run as a coroutine.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.GetServerInfo(infoFetched, failed));
    }

    /// <summary>
    /// Function to request a particular stat from the active platform. 
    /// </summary>
    /// <param name="statName">The name of the desired stat to check for.</param>
    /// <param name="stat">The resulting value of the stat if available.</param>
    public static bool GetStat(string statName, out int stat) {
        // The bool reports whether the stat was available. Read stat only when it is true.
        return _platform.GetStat(statName, out stat);
    }

    /// <summary>
    /// Function to set a stats value with the active platform.
    /// </summary>
    /// <param name="statName">The name of the stat to alter.</param>
    /// <param name="stat">The value to set for the given stat name.</param>
    /// <param name="unlockAchievements">Whether this update should unlock achievements if possible.</param>
    public static bool SetStat(string statName, int stat, bool unlockAchievements) {
        // Only the backend's copy of the stat is changed here. StoreStats is what sends changed
        // values online.
        return _platform.SetStat(statName, stat, unlockAchievements);
    }

    /// <summary>
    /// Function to be called once the player's stats have been loaded, passing them on to the active platform.
    /// </summary>
    /// <param name="stats">The player's current stats.</param>
    public static void StatsPostLoad(PlayerCurrentStats stats) {
        // Hands the loaded stats to the backend. It belongs after stats loading, so the backend
        // sees current values before any SetStat calls.
        _platform.StatsPostLoad(stats);
    }

    /// <summary>
    /// Function to tell the active platform to send its changed stat data to its online store.
    /// </summary>
    public static bool StoreStats() {
        // Sends any stat changes made with SetStat. The result says whether the backend accepted
        // the request.
        return _platform.StoreStats();
    }

    /// <summary>
    /// Function to request to the active platform if a specific file exists on the cloud.
    /// </summary>
    /// <param name="fileName">The full file path and name.</param>
    /// <returns>If the given file exists on the cloud.</returns>
    public static bool CloudFileExists(string fileName) {
        return _platform.CloudFileExists(fileName);
    }

    /// <summary>
    /// Function to request the platform to download a specific file from the cloud. If the resulting call returns false, data will be null.
    /// </summary>
    /// <param name="fileName">The target cloud file to request.</param>
    /// <param name="data">The resulting data from the file, may be null if the request returns false.</param>
    public static bool DownloadFromCloud(string fileName, out object data) {
        // When the result is false, data should be treated as null and not read.
        return _platform.DownloadFromCloud(fileName, out data);
    }

    /// <summary>
    /// Function to return if the active platform supports saving data to a platform cloud storage.
    /// </summary>
    public static bool SupportsSaveToCloud() {
        return _platform.SupportsSaveToCloud();
    }

    /// <summary>
    /// Function to save a specific piece of data to the platform's online cloud storage.
    /// </summary>
    /// <param name="fileName">The target file name within the cloud storage to save to.</param>
    /// <param name="data">The data to save to the cloud.</param>
    /// <returns>Returns true if the data was saved successfully.</returns>
    public static bool SaveToCloud(string fileName, object data) {
        // The data is an object and is passed on unconverted. How it is serialized is up to the
        // backend; SaveBytesToCloud takes raw bytes instead.
        return _platform.SaveToCloud(fileName, data);
    }

    /// <summary>
    /// Function to save a specific piece of byte data to the platform's online cloud storage.
    /// </summary>
    /// <param name="fileName">The target file name within the cloud storage to save to.</param>
    /// <param name="bytes">The data to save to the cloud.</param>
    /// <returns>Returns true if the data was saved successfully.</returns>
    public static bool SaveBytesToCloud(string fileName, byte[] bytes) {
        return _platform.SaveBytesToCloud(fileName, bytes);
    }

    /// <summary>
    /// Function to return how many files remain that are only local and not on our 
    /// server yet.
    /// </summary>
    public static int GetLocalFilesNotOnCloudCount() {
        // The count pairs with SaveLocalFilesNotOnCloud, which uploads those files.
        return _platform.GetLocalFilesNotOnCloudCount();
    }

    /// <summary>
    /// Function to request that all local files not yet on the server be save to it.
    /// </summary>
    public static void SaveLocalFilesNotOnCloud() {
        _platform.SaveLocalFilesNotOnCloud();
    }

    /// <summary>
    /// Function to request that the given local file is uplinked into the platform as a workshop item, and published to the user's subscribed content.
    /// </summary>
    /// <param name="fileName">The target filename to publish to.</param>
    /// <param name="details">Additional details to describe the target ugc file.</param>
    public static IEnumerator PublishCloudFile(string fileName, params object[] details) {
        // The params array is forwarded as a single object array. Its meaning and order are set by
        // the backend's PublishCloudFile.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.PublishCloudFile(fileName, details));
    }

    /// <summary>
    /// Function to delete a cloud saved file.
    /// </summary>
    /// <param name="fileName">File name to delete</param>
    public static bool DeleteCloudFile(string fileName) {
        return _platform.DeleteCloudFile(fileName);
    }

    /// <summary>
    /// Function to return the current cloud directory.
    /// </summary>
    public static string GetCloudDirectory() {
        return _platform.GetCloudDirectory();
    }

    /// <summary>
    /// Function to send the users vote to the active platform.
    /// </summary>
    /// <param name="vote">The user's vote.</param>
    public static IEnumerator SubmitUserVote(bool vote) {
        // The vote is passed on as a plain bool. No world is given, so the backend decides what
        // the vote applies to.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.SubmitUserVote(vote));
    }

    /// <summary>
    /// Function to provide a users rating for a specific UGC world file.
    /// </summary>
    /// <param name="info">The world to rate.</param>
    /// <param name="rating">The rating of this levels enjoyability.</param>
    public static IEnumerator SubmitUserRating(WorldInfo info, float rating) {
        // The rating is forwarded without range checks.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.SubmitUserRating(info, rating));
    }
    
    /// <summary>
    /// Function to return the names of all valid online tags.
    /// </summary>
    public static string[] GetTags() {
        return _platform.GetTags();
    }

    /// <summary>
    /// Function to return WorldInfo's for any level this user subscribes to.
    /// </summary>
    /// <returns>The levels the given user subscribes to.</returns>
    public static List<WorldInfo> GetLocalUserUGCLevelInfo() {
        return _platform.GetLocalUserUGCLevelInfo();
    }

    /// <summary>
    /// Function to request that the user unsubscribes from the given level.
    /// </summary>
    /// <param name="worldInfo">The level that the user is unsubscribing from.</param>
    /// <param name="onComplete">Callback for when the request completes successfully.</param>
    /// <param name="onFail">Callback for when the request fails.</param>
    public static void UnsubscribeFromLevel(WorldInfo worldInfo, System.Action<WorldInfo> onComplete, System.Action onFail) {
        (_platform as MonoBehaviour).StartCoroutine(_platform.UnsubscribeFromLevel(worldInfo, onComplete, onFail));
    }

    /// <summary>
    /// Function to download and automatically play a UGC level by its WorldInfo.
    /// </summary>
    /// <param name="worldInfo">The UGC world info to download and play.</param>
    public static IEnumerator DownloadAndPlayUGCLevel(WorldInfo worldInfo, System.Action onSuccess, System.Action onFail) {
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DownloadAndPlayUGCLevel(worldInfo, onSuccess, onFail));
    }

    /// <summary>
    /// Function to visit a UGC Item's Google Play or Steam Workshop Item Page
    /// </summary>
    /// <param name="info">The level to view the page of.</param>
    public static bool VisitUGCItemHomepage(WorldInfo info) {
        return _platform.VisitUGCItemHomepage(info);
    }

    /// <summary>
    /// Function to download all UGC world infos and forward the results to the given callback.
    /// </summary>
    /// <param name="mode">Which set of levels to fetch info for.</param>
    /// <param name="onWorldInfoFetched">The callback to tell when we've downloaded a new UGC world info.</param>
    public static void DownloadUGCWorldInfos(WorldBrowseMode mode, System.Action<WorldInfo> onWorldInfoFetched) {
        // Results come back one WorldInfo at a time through the callback, so the callback may run
        // many times for a single call.
        _platform.DownloadUGCWorldInfos(mode, onWorldInfoFetched);
    }

    /// <summary>
    /// Function to request that a given UGC level is imported and saved locally with a new name.
    /// </summary>
    /// <param name="world">The world to import locally.</param>
    /// <param name="targetFileName">The fileName the world source file should be saved under.</param>
    public static IEnumerator DuplicateUGCLevel(WorldInfo world, System.Action onComplete, System.Action onFail, string targetFileName) {
        // The wrapper takes onComplete, onFail, targetFileName, but the backend takes world,
        // targetFileName, onComplete, onFail. Keep this reordering if either signature changes.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DuplicateUGCLevel(world, targetFileName, onComplete, onFail));
    }


    /// <summary>
    /// Function to precache all WorldInfo data for a given world info.
    /// </summary>
    /// <param name="info">Which worldinfo to load the details of.</param>
    public static void PrecacheWorldInfoDetails(WorldInfo info, System.Action<WorldInfo> onComplete = null) {
        (_platform as MonoBehaviour).StartCoroutine(_platform.PrecacheWorldInfoDetails(info, onComplete));
    }

    /// <summary>
    /// Function to unload a world info details such as its preview image.
    /// </summary>
    /// <param name="info">Which world info to unload details for.</param>
    public static void UnloadWorldInfoDetails(WorldInfo info) {
        // This pairs with PrecacheWorldInfoDetails. After unloading, GetPreviewImageForWorld may
        // no longer have an image for this world.
        _platform.UnloadWorldInfoDetails(info);
    }
    
    /// <summary>
    /// Function to retrieve the preview image for a given world.
    /// </summary>
    /// <param name="info">The world that is requesting the preview image.</param>
    public static Texture2D GetPreviewImageForWorld(WorldInfo info) {
        // Returns whatever the backend has cached. The image may be missing until
        // PrecacheWorldInfoDetails has finished for this world.
        return _platform.GetPreviewImageForWorld(info);
    }
    
    /// <summary>
    /// Get the ownership state of the given item identifier, or returns Unknown if not valid or invalid for this platform.
    /// </summary>
    /// <param name="itemCommonID">The item cross platform IAP identifier to check for.</param>
    public static ItemOwnershipState GetItemOwnershipStatus(string itemCommonID) {
        // Takes the cross-platform item id. Mapping it to a store id, and returning Unknown for
        // ids the platform cannot resolve, is up to the backend.
        return _platform.GetItemOwnershipStatus(itemCommonID);
    }

    /// <summary>
    /// Function to initiate a IAP purchase with the platform service.
    /// </summary>
    /// <param name="itemID">The item identifier to purchase.</param>
    public static void InitiateIAPPurchase(string itemID) {
        // Only starts the purchase. The outcome is not returned here, so read it later through
        // GetItemOwnershipStatus.
        _platform.InitiateIAPPurchase(itemID);
    }

    /// <summary>
    /// Function to request that the portal level be downloaded from online.
    /// </summary>
    public static IEnumerator DownloadPortalLevel() {
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DownloadPortalLevel());
    }

    /// <summary>
    /// Function to return the world info for the downloaded portal level. This will be null if the file hasn't been downloaded.
    /// </summary>
    public static WorldInfo GetPortalLevelInfo() {
        // Returns null until DownloadPortalLevel has finished and saved the file.
        return _platform.GetPortalLevelInfo();
    }

    /// <summary>
    /// Function to request deletion of the users cloud save.
    /// </summary>
    /// <param name="onComplete">Callback if the deletion was a success.</param>
    /// <param name="onFailed">Callback if the deletion failed.</param>
    public static IEnumerator DeleteCloudSave(System.Action onComplete, System.Action<string> onFailed) {
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DeleteCloudSave(onComplete, onFailed));
    }

    /// <summary>
    /// Function to request loading of the active platforms local save.
    /// </summary>
    /// <param name="onComplete">Callback for completion. Will be called even if no save exists or no data is available.</param>
    public static IEnumerator DoLoadLocal(System.Action<SaveGame.SaveKeyValue[]> onComplete) {
        // onComplete also runs when there is no save, so callers must handle an empty or missing
        // result.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DoLoadLocal(onComplete));
    }

    /// <summary>
    /// Function to request loading of the active platform online save.
    /// </summary>
    /// <param name="onComplete">Callback for completion. Will be called even if no save exists or no data is available.</param>
    /// <param name="onFail">Callback for when loading fails, including the error.</param>
    public static IEnumerator DoLoadOnline(System.Action<SaveGame.SaveKeyValue[]> onComplete, System.Action<string> onFail) {
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DoLoadOnline(onComplete, onFail));
    }

    /// <summary>
    /// Function to request saving of the local save with the given data.
    /// </summary>
    /// <param name="data">The data to save.</param>
    /// <param name="onComplete">Callback for when we complete our local save.</param>
    public static IEnumerator DoSaveLocal(Dictionary<string, object> data, System.Action onComplete) {
        // The dictionary is passed to the backend directly. Changing it before the save completes
        // may affect what gets written.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DoSaveLocal(data, onComplete));
    }

    /// <summary>
    /// Function to request saving of the online save with the given data.
    /// </summary>
    /// <param name="data">The data to save.</param>
    /// <param name="forceLocalVersion">Is this request forced so that we ignore the cloud version being newer when auto saving?</param>
    /// <param name="onComplete">The callback for on complete saving of the cloud.</param>
    /// <param name="onFailed">The callback for failure of saving, including the error.</param>
    public static IEnumerator DoSaveOnline(Dictionary<string, object> data, bool forceLocalVersion, System.Action onComplete, System.Action<string> onFailed) {
        // Setting forceLocalVersion to true makes the local data win even when the cloud copy is
        // newer. Leave it false for auto saves, so newer cloud progress is not overwritten.
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.DoSaveOnline(data, forceLocalVersion, onComplete, onFailed));
    }

    /// <summary>
    /// Function to return a status message from the platform after a save is request from a user.
    /// </summary>
    public static string GetStatusMessage() {
        // Only meaningful after a save the user has requested.
        return _platform.GetStatusMessage();
    }

    /// <summary>
    /// Function to get a list of button data available for a given worldinfo.
    /// </summary>
    /// <param name="worldInfo">The world we need to get a list of buttons for what actions can be performed.</param>
    /// <param name="screenMode">The screen mode we're in (viewing a local or a ugc level?)</param>
    public static List<Hashtable> GetButtonDataForWorldInfo(WorldInfo worldInfo, WorldBrowseMode screenMode) {
        // The list of actions depends on both the world and the screen mode, so the same world can
        // show different buttons when browsing local or shared levels.
        return _platform.GetButtonDataForWorldInfo(worldInfo, screenMode);
    }

    /// <summary>
    /// Function to get the username of the currently logged in user.
    /// </summary>
    public static string GetUsername() {
        return _platform.GetUsername();
    }

    /// <summary>
    /// Function to return the key name for saving the played state of the given world.
    /// </summary>
    /// <param name="info">The world to get the save key for.</param>
    public static string GetWorldPlayedSaveKey(WorldInfo info) {
        // Save keys come from the backend, so a world's played state saved under one platform may
        // not be found under another.
        return _platform.GetWorldPlayedSaveKey(info);
    }

    /// <summary>
    /// Function to process a DLC file name and return its DLC hint if it has one.
    /// </summary>
    /// <param name="fileName">The DLC file name to process.</param>
    public static string GetDLCHintFromFile(string fileName) {
        // Whether a file name carries a hint, and what comes back when it does not, is decided by
        // the backend.
        return _platform.GetDLCHintFromFile(fileName);
    }

    /// <summary>
    /// Runs the backend's DLC query as a coroutine. It follows the same MonoBehaviour rule and
    /// caller-started pattern as the other wrappers, and has no callback, so any result stays
    /// inside the backend.
    /// </summary>
    public static IEnumerator QueryDLCInfo() {
        yield return (_platform as MonoBehaviour).StartCoroutine(_platform.QueryDLCInfo());
    }
}
