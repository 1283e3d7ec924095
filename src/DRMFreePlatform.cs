/*
 * Provides the platform services for a build backed by Parse rather than a storefront: login,
 * daily leaderboards, sharing and downloading user worlds, a server-chosen portal world, local
 * saves in PlayerPrefs and DLC detection by file presence. Init registers the instance with
 * Platform and starts the sign-in coroutine. Most network work runs as coroutines that poll a
 * Parse Task once per frame and then invoke the caller's callbacks. Leaderboard methods share
 * currentDailyLeaderboardIndex, which together with the server info held by GameState selects the
 * dateCode to query. Downloaded worlds are gunzipped into the cached world folder and reused while
 * their stored version matches.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Parse;
using Ionic.Zlib;

 public class DRMFreePlatform : MonoBehaviour , IPlatform
{
	/// <summary>
	/// Rows from the most recent DownloadScoresInternal page; PopulateHighscoreData and
	/// GetLeaderboardEntryCount read this list.
	/// </summary>
	private List<ParseObject> leaderboardEntries;
	private string requestedLeaderboardName;
	/// <summary>
	/// Running rank counter. DownloadScoresInternal sets it to one below the first rank of the
	/// page, and PopulateHighscoreData pre-increments it once per row.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Tri-state login flag: null until a sign-in completes or is cancelled, then true or false.
	/// IsSignedIn relies on the null state.
	/// </summary>
	private bool? signedIn;
	private bool initialized;
	/// <summary>
	/// Portal world cache. While it is non-null, DownloadPortalLevel skips the download.
	/// </summary>
	private WorldInfo portalWorldInfo;
	/// <summary>
	/// Maps an item id to a file name relative to the working directory; that file's presence marks
	/// the item as owned.
	/// </summary>
	private Dictionary<string, string> DLC_MAP;

    /// <summary>
    /// Selected slot in the ring of daily leaderboards, compared against the server's
    /// leaderboardIndex to derive a dateCode.
    /// </summary>
    private int currentDailyLeaderboardIndex;

    public DRMFreePlatform()
	{
		leaderboardEntries = new List<ParseObject>();
		currentIndex = -1;
		DLC_MAP = new Dictionary<string, string>();
		DLC_MAP.Add("Zen", "SunriseDLC");
	}

	void Update ()
	{
		
	}

	#region INIT

    public void Init()
    {
		// Registration comes first so that code reached through the sign-in coroutine can already
		// resolve Platform to this instance.
		Platform.SetPlatform(this);

		GameState.Instance().InitParse();
		// SignIn may only open the login dialog and return; initialized becomes true without
		// waiting for the login to finish.
		StartCoroutine(SignIn());
		initialized = true;

		Debug.Log("application folder: " + Path.GetFullPath("."));
		return;
    }
	
	public bool IsInitialized()
	{
		return initialized;
	}

    public void Shutdown()
    {
    }

    /// <summary>
    /// A user session restored by Parse counts as signed in at once. Otherwise the login dialog
    /// opens with the last successful username prefilled, and the dialog drives the rest through
    /// OnSignInCallback or OnSignInCancel.
    /// </summary>
    public System.Collections.IEnumerator SignIn()
    {
        Debug.Log("DRMFreePlatform Signing in...");
		
		if(ParseUser.CurrentUser != null)
		{
			Debug.Log ("already signed in.");
			signedIn = true;
			yield break;
		}

		string username = PlayerPrefs.GetString("username", null);
		NGUIManager.ActivateCodeEvent("ActivateLoginDialog");

		NGUIScreen_Login loginDialog = NGUIManager.Instance().loginScreen;
		loginDialog.DoLoginDialog(username, string.Empty, OnSignInCallback, OnSignInCancel);
	}

	public string GetUsername()
	{
		if(ParseUser.CurrentUser != null)
		{
			return ParseUser.CurrentUser.Username;
		}
		
		return null;
	}

	/// <summary>
	/// Runs the Parse login, then reports the outcome on the main thread: success stores the
	/// username and notifies the menus, and failure passes a message to onFail.
	/// </summary>
	IEnumerator DoSignIn_Internal(string username, string password, System.Action success, System.Action<string> onFail)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("Doing sign in, username: " + username);
		}

		string failMsg = string.Empty;
		bool succeeded = false;
		// The continuation only records its result into captured locals. The loop below polls the
		// continuation task, not the login task, so both flags are already written when the loop
		// exits.
		Task task = ParseUser.LogInAsync(username, password).ContinueWith(t => {
			if (t.IsCanceled)
			{
				Debug.Log("LogInAsync was Cancelled!");
				failMsg = "canceled login";
			}
			else if (t.IsFaulted)
			{
				Debug.Log("LogInAsync is faulted!");
				Debug.Log("Task Exception: " + t.Exception.Message);
				failMsg = t.Exception.Message;

				// When several inner exceptions are ParseExceptions, the last one's message is the
				// one reported.
				foreach(System.Exception e in t.Exception.InnerExceptions)
				{
					ParseException parseException = e as ParseException;
					if(parseException != null)
					{
						failMsg = parseException.Message;
						Debug.Log("Login failed: " + failMsg);
					}
				}
				
			}
			else
			{
				Debug.Log("LogInAsync was successful!");
				succeeded = true;
			}

		});
				
		while(!task.IsCompleted)
		{
			yield return null;
		}

		// The username is remembered only after a successful login. It is the value SignIn
		// prefills the next time.
		if(succeeded)
		{
			PlayerPrefs.SetString("username", username);
			
			signedIn = true;
			success();
			NotifyLoginChange();

		}
		else
		{
			onFail(failMsg);
		}
	}
	
	private void OnSignInCallback(string username, string password, System.Action success, System.Action<string> onFail)
	{
		// The dialog calls this with its own success and failure handlers, so the login dialog
		// decides how each result is shown.
		StartCoroutine(DoSignIn_Internal(username, password, success, onFail));
	}

	private void OnSignInCancel()
	{
		signedIn = false;
	}

    /// <summary>
    /// Clears both stored credential keys before ending the Parse session, so the next SignIn
    /// starts with an empty username field.
    /// </summary>
    public void SignOut()
    {
		PlayerPrefs.DeleteKey("username");
		PlayerPrefs.DeleteKey("password");
		ParseUser.LogOut();
		signedIn = false;
		NotifyLoginChange();
    }

	// The main menu's status line and the Options button follow the login state.
	void NotifyLoginChange()
	{
		NGUIManager.Instance().screen_Launch.NotifyLoginChange();
		NGUIManager.Instance().screen_Options.NotifyLoginChange();
	}

	/// <summary>
	/// message, if given, names a method invoked on this GameObject through SendMessage before the
	/// dialog text is set.
	/// </summary>
	private void FailedLogin(string message, string failedUserMessage)
	{
		if (message != null)
			gameObject.SendMessage(message);

		NGUIScreen_Login.SetLoginDialogMsg("Login Error: " + failedUserMessage);
	}

	/// <summary>
	/// Before any sign-in outcome this returns null. Afterwards it is refreshed from
	/// ParseUser.CurrentUser on each call, so a session that ends elsewhere is reported as false.
	/// </summary>
	public bool? IsSignedIn()
    {
		if(signedIn != null)
		{
			signedIn = (ParseUser.CurrentUser != null);
		}

		return signedIn;
    }

	public bool IsSignedInAndConnected()
	{
		// Being connected means GameState already holds a server info object fetched by
		// GetServerInfo.
		return IsSignedIn() == true && GameState.Instance().serverInfo != null;
	}
	#endregion

	#region UGC_FEATURES

	public bool SupportsWorkshop()
    {
        return false;
    }

    public bool SupportsSaveToCloud()
	{
		return false;
	}

	public bool TestedLocalImport()
	{
		return true;
	}

	public bool SupportsLatestNews()
	{
		return true;
	}
	#endregion

	#region ACHIEVEMENTS_AND_STATS_STORE

	#endregion

	#region LEADERBOARDS

	/// <summary>
	/// Size of the leaderboard ring. The dateCode arithmetic in GetRank, GetLeaderboardName and
	/// DownloadScoresInternal wraps by this count.
	/// </summary>
	public int GetDailyLeaderboardHistoryCount()
	{
		return 7;		
	}

	/// <summary>
	/// Builds a (worldId, dateCode) pair and a REST-style query string. For example, orderBy
	/// "score", limit 10 and skip 20 yield "order=-score&amp;limit=10&amp;skip=20", where the minus
	/// sign means descending order.
	/// </summary>
	void GetScoresQueryParms(int dateCode, int skip_num, int limit, string worldId, string orderBy, out object filter, out string extraParms)
    {
        
		filter =  new System.Tuple<String, int>(worldId, dateCode);
		extraParms = "order=-" + orderBy + "&limit="+limit + "&skip=" + skip_num;
    }
	
    /// <summary>
    /// Finds the signed-in user's 1-based position and score on the daily board of this world. A
    /// None type, or a user absent from the results, gives rank 0 and score 0.
    /// </summary>
    public IEnumerator GetRank(WorldInfo info, LeaderboardType type, System.Action<int, long> OnComplete)
    {
        if(type == LeaderboardType.None)
        {
            OnComplete(0,0);
            yield break;
        }
       
		string worldID = string.Empty;
		// Built-in worlds are keyed by "b." plus their local file name, and shared worlds by their
		// Parse object id. SubmitScore builds the same key.
		if(info.IsBuiltInWorld())
		{
			worldID = "b." + info.localFile.name;
		}
		else
		{
			worldID = info.objectId;
		}

		int serverIndex = GameState.Instance().serverInfo.leaderboardIndex;
		int offset = 0;
		// The browse index lies on a ring of 7 slots. With server index 5 and browse index 3, the
		// offset is -2. With server index 2 and browse index 5, the browse slot belongs to the
		// previous cycle, so the offset is 5 - (2 + 7) = -4, meaning four days before the server's
		// dateCode.
		if(serverIndex < currentDailyLeaderboardIndex)
		{
			offset = (currentDailyLeaderboardIndex - (serverIndex + GetDailyLeaderboardHistoryCount()));
		}
		else
		{
			offset = (currentDailyLeaderboardIndex - serverIndex);
		}

		long dateCode = GameState.Instance().serverInfo.dateCode + offset;

		Task<IEnumerable<ParseObject>> query = null;

		Debug.Log("worldid: " + worldID + ", datecode: " + dateCode + ", dailyIndex: " + currentDailyLeaderboardIndex);
		// No Skip or Limit is applied, so the rank is the user's position within the whole ordered
		// result the server returns.
		query = ParseObject.GetQuery("highscore_single").WhereMatches("worldId", worldID).WhereEqualTo("dateCode", dateCode).OrderByDescending("score").FindAsync();

		int rank = 0;
		long score = 0;
		if(query != null)
		{
			while(!query.IsCompleted)
			{
				yield return null;
			}

			Debug.Log("query completed!");
			if(!query.IsFaulted)
			{
				List<ParseObject> resultList = new List<ParseObject>(query.Result);
				// FindIndex yields -1 when the user has no entry, so adding one gives rank 0 in
				// that case.
				rank = resultList.FindIndex(entry=> (entry.Get<ParseUser>("user").ObjectId == ParseUser.CurrentUser.ObjectId)) + 1;
				if(rank < 0)
				{
					rank = 0;
				}

				if(rank > 0)
				{
					int scoreIndex = rank-1;
					// rank is 1-based, so the score is read from the row just before it.
					score = resultList[scoreIndex].Get<int>("score");
				}
				Debug.Log ("RANK: " + rank + ",SCORE: " + score);
				
			}
			else
			{
				Debug.Log("Query Faulted: " + query.Exception.Message);
			}
		}
		else
		{
			Debug.Log("Query is null");
		}

		Debug.Log("ON COMPLETE");
        OnComplete(rank, score);
    }

    public void SetLeaderboardDailyIndex(int index)
    {
        currentDailyLeaderboardIndex = index;
    }

    #endregion

    #region NEW_UGC_LOADER

    /// <summary>
    /// Streams WorldInfo objects to the callback one at a time. The built-in and level-editor lists
    /// are delivered synchronously, while user worlds arrive later from a coroutine.
    /// </summary>
    public void DownloadUGCWorldInfos(WorldBrowseMode mode, System.Action<WorldInfo> onWorldInfoFetched)
    {
		switch(mode)
		{
			case WorldBrowseMode.BuiltIn:
		
				foreach(WorldInfo info in GameState.Instance().mAllGameTypes)
				{
					if(info.showInMainMenu)
					{
						onWorldInfoFetched(info);
					}
				}

				break;

			case WorldBrowseMode.LevelEditor:
				// The first entry in editor mode is a creation entry with empty strings for its
				// file arguments. GetButtonDataForWorldInfo shows only the New button for such an
				// entry.
				onWorldInfoFetched(new LocalWorldData("NEW", "Create a level from scratch", string.Empty, string.Empty, false, true, false, ItemID.Undefined, false));

				var userWorlds = GetLocalUserUGCLevelInfo();
				foreach(WorldInfo info in userWorlds)
				{
					onWorldInfoFetched(info);
				}

				break;

			case WorldBrowseMode.UserWorlds:
				StartCoroutine(DownloadParseLevels(onWorldInfoFetched));
                break;
        }
    }

	IEnumerator DownloadParseLevels(System.Action<WorldInfo> onWorldInfoFetched)
	{
		// All shared worlds, highest rated first. Nothing is delivered when the query faults or is
		// cancelled.
		Task<IEnumerable<ParseObject>> query = ParseObject.GetQuery("user_world").OrderByDescending("rating").FindAsync();
		while(!query.IsCompleted)
		{
			yield return null;
		}

		if(!query.IsFaulted && !query.IsCanceled)
		{
			foreach(ParseObject pObj in query.Result)
			{
				WorldInfo info = new WorldInfo();

				info.description = pObj.Get<string>("description");
				info.name = pObj.Get<string>("name");
				info.author = pObj.Get<string>("username");
				info.file = pObj.Get<ParseFile>("file");
				pObj.TryGetValue<int>("version", out info.version);
				info.objectId = pObj.ObjectId;
				// Worlds without a rating get -1, which keeps them distinct from a real rating.
				if(pObj.TryGetValue<float>("rating", out info.rating) == false)
				{
					info.rating = -1;
				}			

				if(pObj.TryGetValue<bool>("hasLeaderboards", out info.hasLeaderboards) == false)
				{
					info.hasLeaderboards = false;
				}

				onWorldInfoFetched(info);
			}
		}
	}

	
	/// <summary>
	/// Completes at once. PrecacheWorldInfoDetails still waits on its callback before marking the
	/// info as precached.
	/// </summary>
	IEnumerator PrecacheWorldInfoLeaderboards(WorldInfo info, System.Action onComplete)
	{
		WorldInfoDetails_DRMFree levelInfo = info.platformDetails as WorldInfoDetails_DRMFree;
		onComplete();
		yield break;
	}

    /// <summary>
    /// Marks the info as Loading, attaches platform details if none exist, assigns a preview
    /// texture and refreshes the name and description of local user worlds. After leaderboard
    /// precaching and one further frame, it marks the info Precached and calls onComplete.
    /// </summary>
    public IEnumerator PrecacheWorldInfoDetails(WorldInfo info, System.Action<WorldInfo> onComplete = null)
    {
		if(info == null)
		{
			Debug.Log ("precacheWorldInfoDetails passed Null WorldInfo!");
			yield break;
		}

		info.precacheMetadataState = WorldInfo.PrecacheState.Loading;
			
		WorldInfoDetails_DRMFree levelInfo = info.platformDetails as WorldInfoDetails_DRMFree;
		if(levelInfo == null)
		{
			levelInfo = new WorldInfoDetails_DRMFree();
			info.platformDetails = levelInfo;			
		}

		if(info.previewTexture == null && info.IsBuiltInWorld())
		{
            info.previewTexture = ((UnityEngine.Texture2D)UnityEngine.Resources.Load("Worlds/" + info.localFile.name + "_preview", typeof(UnityEngine.Texture2D)));
		}
		else if(info.IsBuiltInWorld() == false)
		{
			info.previewTexture = (UnityEngine.Texture2D )UnityEngine.Resources.Load("Worlds/Basic_preview", typeof(UnityEngine.Texture2D));
		}

		// For files in the user world folder, the name and description come from the file itself,
		// and the description is prefixed with the file name.
		if(info.localFile != null && info.localFile.folder != null && info.localFile.folder.Contains(GameState.USER_WORLD_DIR))
		{
			WorldSaveData saveData = WorldSaveLoad.LoadFromFile(info.localFile.name, false, info.localFile.folder);

			if(saveData != null && saveData.worldDef != null)
			{
				info.description = "Filename: \n" + info.localFile.name + "\n\n" + saveData.worldDef.worldDescription;
				info.name = saveData.worldDef.worldName;
			}

		}

        bool foundLeaderboards = false;
        StartCoroutine(PrecacheWorldInfoLeaderboards(info, () =>
		{
			foundLeaderboards = true;
		}));

		while(!foundLeaderboards)
		{
			yield return null;
		}

		yield return null;

        info.precacheMetadataState = WorldInfo.PrecacheState.Precached;
        if(onComplete != null)
        {
            onComplete(info);
        }
    }

	/// <summary>
	/// Returns "&lt;worldId&gt;_&lt;dateCode&gt;", using the same id rule and ring offset as
	/// GetRank. The type argument does not change the result.
	/// </summary>
	public string GetLeaderboardName(WorldInfo info, LeaderboardType type)
	{
		string worldID = string.Empty;
		if(info.IsBuiltInWorld())
		{
			worldID = "b." + info.localFile.name;
		}
		else
		{
			worldID = info.objectId;
		}

		int serverIndex = GameState.Instance().serverInfo.leaderboardIndex;
		int offset = 0;
		if(serverIndex < currentDailyLeaderboardIndex)
		{
			offset = (currentDailyLeaderboardIndex - (serverIndex + GetDailyLeaderboardHistoryCount()));
		}
		else
		{
			offset = (currentDailyLeaderboardIndex - serverIndex);
		}

		long dateCode = GameState.Instance().serverInfo.dateCode + offset;
		return worldID + "_" + dateCode;
	}

	public void DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, System.Action<List<Hashtable>> OnComplete, System.Action<string> OnFail)
	{
        DownloadScoresParms parms = new DownloadScoresParms { info = info, type = type, startIndex = startIndex, endIndex = endIndex, filter = filter, onComplete = OnComplete, OnFail = OnFail };
		// The coroutine is started by name because StopCoroutine(string) stops only coroutines
		// started that way. A new request therefore cancels one still in flight, so an older page
		// cannot overwrite a newer one. Starting by name passes a single argument, which is why
		// the parameters are bundled into DownloadScoresParms.
		StopCoroutine("DownloadScoresInternal");
        StartCoroutine("DownloadScoresInternal", parms);
	}

    class DownloadScoresParms
    {
        public WorldInfo info;
        public LeaderboardType type;
        public int startIndex;
        public int endIndex;
        public LeaderboardFilter filter;
        public System.Action<List<Hashtable>> onComplete;
        public System.Action<string> OnFail;
    }

	/// <summary>
	/// Fetches one page of the daily board and hands the rows to OnComplete as Hashtables built by
	/// PopulateHighscoreData. A faulted or cancelled query reports "Server error" instead.
	/// </summary>
	private IEnumerator DownloadScoresInternal(DownloadScoresParms parms)
	{
		WorldInfo info = parms.info;
		LeaderboardType type = parms.type;
		int startIndex = parms.startIndex;
		int endIndex = parms.endIndex;
		LeaderboardFilter filter = parms.filter;
		System.Action<List<Hashtable>> OnComplete = parms.onComplete;
		System.Action<string> OnFail = parms.OnFail;

		string worldID = string.Empty;
		if(info.IsBuiltInWorld())
		{
			worldID = "b." + info.localFile.name;
		}
		else
		{
			worldID = info.objectId;
		}

		Debug.Log("Server: " + GameState.Instance().serverInfo.leaderboardIndex + ", Browse: " + currentDailyLeaderboardIndex);
		int serverIndex = GameState.Instance().serverInfo.leaderboardIndex;
		int offset = 0;
		if(serverIndex < currentDailyLeaderboardIndex)
		{
			offset = (currentDailyLeaderboardIndex - (serverIndex + GetDailyLeaderboardHistoryCount()));
		}
		else
		{
			offset = (currentDailyLeaderboardIndex - serverIndex);
		}

		long dateCode = GameState.Instance().serverInfo.dateCode + offset;
		
		// startIndex arrives 1-based and is turned into a zero-based skip. With startIndex 11 and
		// endIndex 20, the query skips 10 rows, limits to 20 - 10 = 10 rows, and the rank labels
		// run from #11 to #20.
		startIndex--;
		currentIndex = startIndex;

		Task<IEnumerable<ParseObject>> query = null;

		Debug.Log("worldid: " + worldID + ", datecode: " + dateCode + ", dailyIndex: " + currentDailyLeaderboardIndex);

        query = ParseObject.GetQuery("highscore_single").WhereMatches("worldId", worldID).WhereEqualTo("dateCode", dateCode).OrderByDescending("score").Skip(startIndex).Limit(endIndex - startIndex).FindAsync();

		if(query != null)
		{
			while(!query.IsCompleted)
			{
				yield return null;
			}

			if(!query.IsFaulted && !query.IsCanceled)
			{
				leaderboardEntries = new List<ParseObject>(query.Result);
			}
			else
			{
				OnFail("Server error");
				yield break;
			}

		}

		OnComplete(PopulateHighscoreData());
	}

    /// <summary>
    /// Submits only when a Parse user exists and GameState allows submitting. On success it calls
    /// OnCompleteSubmit, waits five seconds and re-reads the user's rank from today's board. A rank
    /// of 0 is reported as a failure.
    /// </summary>
    public IEnumerator SubmitScore(WorldInfo forWorld, long score, System.Action OnCompleteSubmit, System.Action<int> onCalculatedRank, System.Action<string> OnFail)
    {
        if(ParseUser.CurrentUser != null && GameState.Instance().ShouldSubmitHighscore() == true)
        {
            int rank = -1;
            int dateCode = GameState.Instance().GetDateSeed();

            Dictionary<string, object> data = new Dictionary<string, object>();
            // The score is sent as a string, and that same string feeds the hash below.
            string scoreString = score.ToString();
            data.Add("score", scoreString);
            data.Add("datecode", dateCode);
            data.Add("version", float.Parse(GameState.VersionString, CultureInfo.InvariantCulture));

			string worldId = string.Empty;
			if(forWorld.IsBuiltInWorld())
			{
				worldId = "b." + forWorld.localFile.name;	
			}
			else
			{
				worldId = forWorld.objectId;
			}

            data.Add("world_id", worldId);
            
			// The security key is an MD5 over a fixed prefix, the score string, the user's object
			// id and the date code, concatenated in that order.
			string hashInput = "SCORE_HASH_SALT_PLACEHOLDER" + scoreString + ((ParseObject)ParseUser.CurrentUser).ObjectId + dateCode;
            string md5 = CylelinUser.Md5Sum(hashInput);

            data.Add("securityKey", md5);
            if(Debug.isDebugBuild)
            {
                Debug.Log("Submitting score:" + scoreString);
            }

			Task<int> task = ParseCloud.CallFunctionAsync<int>("submit_score_single", data);
			while(!task.IsCompleted)
			{
				yield return null;
			}

			if(!task.IsFaulted)
			{
                // The rank returned by the cloud function is overwritten by the GetRank callback
                // below.
                rank = task.Result;
                OnCompleteSubmit();

                yield return new WaitForSeconds(5);

                // Setting the browse index to the server's index makes the ring offset 0, so
                // GetRank reads the current day's board.
                currentDailyLeaderboardIndex = GameState.Instance().serverInfo.leaderboardIndex;
                
                yield return StartCoroutine(Platform.GetRank(forWorld, LeaderboardType.Daily, (foundRank, foundScore) => {
                    rank = foundRank;
                }));

                if(rank == 0)
                {
                    OnFail("Couldn't calculate rank");   
                } 
                else
                {
                    onCalculatedRank(rank);
                }

                yield break;             
			}

            OnFail("Server error");
            yield break;
        }

        Debug.Log("Failed to submit score..");            
        OnFail("Server error");
    }

	public void CancelScoreAndAvatarDownload()
	{

	}

	public bool HasLeaderboard()
	{
		return true;
	}

	public string GetSelectedWorkshopLeaderboardString()
	{
		return string.Empty;
	}

	public string GetDailySuffix()
	{
		return "_daily";
	}

	public string GetAllTimeSuffix()
	{
		return "_alltime";
	}

    public bool VisitUGCItemHomepage(WorldInfo info)
    {
        return false;
    }

    /// <summary>
    /// Converts leaderboardEntries into rows with "username", a string "score" and a "ranklabel" of
    /// the form "#&lt;n&gt;". n continues from currentIndex, so this must follow
    /// DownloadScoresInternal to get correct ranks.
    /// </summary>
    public List<Hashtable> PopulateHighscoreData()
    {
		List<Hashtable> leaderboardResults= new List<Hashtable>(leaderboardEntries.Count);
		
		for (int i=0;i<leaderboardEntries.Count;i++)
		{
			var data = leaderboardEntries[i];
			
			var leaderboardEntry = new Hashtable();
			
			leaderboardEntry.Add("username", data.Get<string>("username"));
			leaderboardEntry.Add("score", string.Empty + data.Get<int>("score"));
			currentIndex++;
			leaderboardEntry.Add("ranklabel", "#"+currentIndex);
			
			leaderboardResults.Add(leaderboardEntry);
		}
		
		return leaderboardResults;
	}
	
	public int GetLeaderboardEntryCount()
	{
		return leaderboardEntries.Count;
	}

	#endregion

	#region FRIENDS

	public bool HasFriendsList()
	{
		return false; 
	}

	#endregion

	#region SERVER_INFO
	/// <summary>
	/// A null sign-in state does not equal false, so the fetch still runs before any sign-in
	/// outcome. Only an explicit false skips it.
	/// </summary>
	public IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed)
	{
		if(IsSignedIn() == false)
		{
			failed("not signed in, skipping ServerInfo...");
			yield break;
		}
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Task<object> t = ParseCloud.CallFunctionAsync<object>("get_current_server_info", parameters);
		while(!t.IsCompleted)
		{
			yield return null;
		}

		Debug.Log("parse task done.");
		if(t.IsCanceled)
		{
			Debug.Log("Parse GetServerInfo task was canceled?!");	
			failed("Task Canceled.");
			yield break;
		}

		yield return new WaitForSeconds(0.1f);
		
		Debug.Log ("checking serverinfo...");
		if(!t.IsFaulted)
		{
			
			if(t.Result == null)
			{
				failed("Server returned null serverInfo");
				yield break;
			}

			IDictionary<string, object> result = t.Result as Dictionary<string, object>;

			CurrentServerInfo serverInfo = new CurrentServerInfo();
			// dateCode and dateTimeLeft are cast straight to long, while the two counts are parsed
			// from their string form.
			serverInfo.dateCode = (long)result["dateCode"];
			serverInfo.dateTimeLeft = (long)result["dateTimeLeft"];
			serverInfo.leaderboardDailyCount = int.Parse(result["leaderboardDailyCount"].ToString());
			serverInfo.leaderboardIndex = int.Parse(result["leaderboardIndex"].ToString());

			if(result.ContainsKey("portalWorld"))
			{
				serverInfo.portalWorld = CylelinUser.ParseModData((ParseObject)result["portalWorld"]);
			}

			// dateCode counts days since the Unix epoch. Days times milliseconds per day gives
			// milliseconds, and multiplying by 10000 converts them to 100-nanosecond DateTime
			// ticks.
			long msSince1970 = serverInfo.dateCode * GameState.MsPerDay();
			DateTime date = new System.DateTime(1970, 1, 1).AddTicks(msSince1970*10000);

			//Leaderboards Start 1 day ago.
			date = date.AddDays(-1);							

			serverInfo.currentLeaderboardDate = date;
			infoFetched(serverInfo);
		}
		else
		{
			Debug.Log ("Parse call failed!");
			failed(t.Exception.Message);
		}
	}	
	#endregion

	#region STATS AND ACHIEVEMENT RECORDING
	public bool GetStat(string statName, out int stat)
	{
		
		stat = 0;
		return false;
	}
	
	public bool SetStat(string statName, int stat, bool unlockAchievements)
	{
		return false;
	}

	public void StatsPostLoad(PlayerCurrentStats stats)
	{
		
	}

	public bool StoreStats()
	{
		return false;
	}
	#endregion
	
	#region FILE_SYSTEM

	public bool CloudFileExists(string fileName)
	{
		return false;
	}

	public bool DownloadFromCloud(string fileName, out System.Object data)
	{
		data = null;
		return false;	
	}
	
	public bool SaveToCloud(string fileName, System.Object data)
	{
		return false;
	}
	
	public bool SaveBytesToCloud(string fileName, byte[] bytes)
	{
		return false;
	}

	public int GetLocalFilesNotOnCloudCount()
	{
		return 0;
	}
		
	public void SaveLocalFilesNotOnCloud()
	{

	}
	
	public IEnumerator PublishCloudFile(string fileName, params object [] details)
	{
		yield return null;
	}

	public bool DeleteCloudFile(string fileName)
	{
		File.Delete(fileName);
		return false;
	}

	public string GetCloudDirectory()
	{
		return GameState.USER_DEFAULT_WORLD_DIR + "/";
	}

	#endregion

	#region RATINGS
	public IEnumerator SubmitUserVote(bool vote)
	{
		yield return null;
	}

	public IEnumerator SubmitUserRating(WorldInfo info, float rating)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		data.Add("worldID", info.objectId);
		data.Add("rating", rating);

		Task<string> task = ParseCloud.CallFunctionAsync<string>("submit_user_world_rating", data);
		while(!task.IsCompleted)
		{
			yield return null;
		}

		if(!task.IsFaulted)
		{
			Debug.Log("SubmitUserRating Success: " + task.Result);
		}
		else
		{
			Debug.LogWarning("SubmitUserRating faulted: " + task.Exception.Message);
		}
	}

	#endregion

	public string[] GetTags()
	{
		return null;
	}

    #region USER_WORLDS

    /// <summary>
    /// Lists the top-level "*.xml" files of the user world folder as local, editable worlds named
    /// after the file without its extension; for example, "Canyon.xml" becomes "Canyon".
    /// </summary>
    public List<WorldInfo> GetLocalUserUGCLevelInfo()
    {
        List<WorldInfo> worlds = new List<WorldInfo>();
        DirectoryInfo dirInfo = new DirectoryInfo(GameState.USER_WORLD_DIR);

        if(dirInfo != null)
        {
            FileInfo[] allUserWorlds = dirInfo.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
            Debug.Log("User worlds found: " + allUserWorlds.Length);
            for(int i=0; i<allUserWorlds.Length; ++i)
            {
                var file = allUserWorlds[i];
                string name = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                worlds.Add(new LocalWorldData(name, string.Empty, name, GameState.USER_WORLD_DIR, true, true, true, ItemID.Undefined, false));
            }
        }

        return worlds;
    }

    /// <summary>
    /// Uses the cached copy only when its stored community version equals info.version. Otherwise
    /// it downloads the gzipped file, caches it as XML and records the version, then enters game
    /// mode with the callbacks passed in.
    /// </summary>
    public IEnumerator DownloadAndPlayUGCLevel(WorldInfo info, System.Action onSuccess, System.Action onFail)
	{
		bool hasFileCached = false;
		bool failed = false;
		string failedReason = string.Empty;


		string targetFilePath = Path.Combine(GameState.CACHED_WORLD_DIR, info.file.Name + ".xml");
		if (File.Exists(targetFilePath))
		{
			WorldSaveData worldData = WorldSaveLoad.LoadFromFile(info.file.Name, false, GameState.CACHED_WORLD_DIR);
			if (worldData != null && worldData.worldDef != null)
			{
				if (worldData.worldDef.worldCommunityVersion == info.version)
				{
					Debug.Log("Using local file cache for world id: " + info.file.Name);
					hasFileCached = true;
					info.localFile.folder = GameState.CACHED_WORLD_DIR;
					info.cachedWorldData = worldData;
				}
				else
				{
					Debug.Log("Local cache is out of date: " + info.file.Name);
				}
			}
		}

		if(!hasFileCached)
		{
			string url = info.file.Url.AbsoluteUri;
            if(Debug.isDebugBuild)
            {
                Debug.Log("Downloading file from url: " + url);
            }

			WWW www = new WWW(url);
			yield return www;

			if (www.error == null)
			{
				Debug.Log("File downloaded");
				byte[] data = www.bytes;
				byte[] bytesUncompressed = null; 

				try
				{
					// The server copy is gzip-compressed. A file that will not decompress fails
					// the load, and nothing is written to the cache.
					bytesUncompressed = Ionic.Zlib.GZipStream.UncompressBuffer(data);
				}
				catch(System.Exception e)
				{
					failed = true;
					failedReason = "Couldn't load that world! Please make sure you're running the latest version of Race The Sun, and email support@gamestudio.example to let us know something's broken! See log for details.";
					Debug.Log ("Error loading world: " + e.Message);
				}

				if(!failed)
				{
					FileStream file = new FileStream(targetFilePath, FileMode.Create);
					file.Write(bytesUncompressed, 0, bytesUncompressed.Length);
					file.Close();
			
					WorldSaveData worldData = WorldSaveLoad.LoadFromFile(info.file.Name, false, GameState.CACHED_WORLD_DIR);

					if(worldData != null)
					{
						// The version is stamped into the cached file so the cache check above
						// matches on later plays. The shared id is cleared so the downloaded copy
						// does not carry one.
						worldData.worldDef.worldCommunityVersion = info.version;
						worldData.worldDef.communitySharedID = string.Empty;
				
						WorldSaveLoad.SaveToFile(info.file.Name, GameState.CACHED_WORLD_DIR , worldData);
						
						info.localFile.folder = GameState.CACHED_WORLD_DIR;
						info.cachedWorldData = worldData;	
					}
					else
					{
						failed = true;
						failedReason = "Problem trying to save that world file..";
					}
				}
			}
			else
			{
				failed = true;
				failedReason = "Error connecting to server:" + www.error; 
			}
		}

		if(!failed)
		{
			GameState.Instance().EnterGameMode(info, null, ()=>{
				onSuccess();
			}, ()=>{
				onFail();
			});
		}
		else
		{
			if(onFail != null)
			{
				onFail();
			}
			Debug.Log("Download failed. Reason: " + failedReason);
		}
	}

	public void UnloadWorldInfoDetails(WorldInfo info)
    {
		
	}

    public System.Collections.IEnumerator UnsubscribeFromLevel(WorldInfo worldInfo, System.Action<WorldInfo> onComplete, System.Action onFail)
    {
		yield return null;	
	}

	public void SelectLevel(int index, out string name, out string description, out string author, out float score, out List<string> tags)
	{
        name = string.Empty;
        description = string.Empty;
        author = string.Empty;
        score = 0;
        tags = new List<string>();
    }

	public IEnumerator DuplicateUGCLevel(WorldInfo world, string targetFileName, System.Action onComplete, System.Action onFail)
	{
		yield return null;
	}

	#endregion

	#region Osaka_Station

	/// <summary>
	/// Runs only while no portal world is cached. On a network error it falls back to the first
	/// local portal world, and a decompression or load failure leaves the cache null for a later
	/// retry.
	/// </summary>
	public IEnumerator DownloadPortalLevel()
	{
		Debug.Log("Download Portal Level: " + GameState.Instance().serverInfo.portalWorld.name);
	
		ParseFile parseFile = GameState.Instance().serverInfo.portalWorld.file;
		
		bool failed = false;
		string failedReason = string.Empty;

		string targetFilePath = Path.Combine(GameState.CACHED_WORLD_DIR, parseFile.Name + ".xml");
		if(portalWorldInfo == null)
		{		
			string url = parseFile.Url.AbsoluteUri;
			Debug.Log ("download from url: " + url);
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				byte[] data = www.bytes;
				byte[] bytesUncompressed = null; 
				
				try
				{
					bytesUncompressed = Ionic.Zlib.GZipStream.UncompressBuffer(data);
				}
				catch(System.Exception e)
				{
					failed = true;
					failedReason = "Couldn't load that world! Please make sure you're running the latest version of Race The Sun, and email support@gamestudio.example to let us know something's broken! See log for details.";
					Debug.Log ("Error loading world: " + e.Message);
				}
				
				if(!failed)
				{
					FileStream file = new FileStream(targetFilePath, FileMode.Create);
					file.Write(bytesUncompressed, 0, bytesUncompressed.Length);
					file.Close();
					
					WorldSaveData worldData = WorldSaveLoad.LoadFromFile(parseFile.Name, false, GameState.CACHED_WORLD_DIR);
					
					if(worldData != null)
					{
						worldData.worldDef.worldCommunityVersion = GameState.Instance().serverInfo.portalWorld.version;
						worldData.worldDef.communitySharedID = string.Empty;
						
						WorldSaveLoad.SaveToFile(parseFile.Name, GameState.CACHED_WORLD_DIR, worldData);
						portalWorldInfo = new WorldInfo();
						portalWorldInfo.localFile.folder = GameState.CACHED_WORLD_DIR;
						portalWorldInfo.cachedWorldData = worldData;	
					}
					else
					{
						failed = true;
						failedReason = "Problem trying to save that world file..";
					}
					Debug.Log("Saved portal world to: " + targetFilePath);
				}
			}
			else
			{
				failed = true;
				failedReason = www.error; 
				portalWorldInfo = GameState.Instance().mLocalPortalWorlds[0];
			}
		}

		if(failed)
		{
			Debug.LogError("Download Portal Level Failed: " + failedReason);
		}
	}
	
	public WorldInfo GetPortalLevelInfo()
	{
		return portalWorldInfo;
	}
	
	#endregion

	#region LOAD_AND_SAVE

	/// <summary>
	/// Writes each save key from data to PlayerPrefs by its declared type. Every key in
	/// SaveGame.ReadOnlySaveKeys must be present in data with a value of that type, or the cast or
	/// lookup throws.
	/// </summary>
	public IEnumerator DoSaveLocal(Dictionary<string, object> data, System.Action onComplete)
	{
		foreach (SaveKeySignature key in SaveGame.ReadOnlySaveKeys)
		{
			switch (key.type)
			{
				case SaveKeyType.Int:
					PlayerPrefs.SetInt(key.key, (int) data[key.key]);
					break;
				case SaveKeyType.Long:
					// PlayerPrefs has no long type, so longs are stored as decimal strings.
					PlayerPrefs.SetString(key.key, ((long) data[key.key]).ToString());
					break;
				case SaveKeyType.Float:
					PlayerPrefs.SetFloat(key.key, (float) data[key.key]);
					break;
				default:
					PlayerPrefs.SetString(key.key, (string) data[key.key]);
					break;
			}
		}
		PlayerPrefs.Save();

		yield return null;
		onComplete();
	}
	
	public IEnumerator DoSaveOnline(Dictionary<string, object> data, bool forceLocalVersion, System.Action onComplete, System.Action<string> onFailed)
    {
        yield return null;
    }
	
	/// <summary>
	/// Reads every save key with its default. A key whose read throws is logged and left out of the
	/// result rather than stopping the load.
	/// </summary>
	public IEnumerator DoLoadLocal(System.Action<SaveGame.SaveKeyValue[]> onComplete)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		List<SaveGame.SaveKeyValue> values = new List<SaveGame.SaveKeyValue>();

		foreach (SaveKeySignature key in SaveGame.ReadOnlySaveKeys)
		{
			try
			{
				object val;
				switch (key.type)
				{
					case SaveKeyType.Int:
						val = PlayerPrefs.GetInt(key.key, key.defaultVal != null ? (int)key.defaultVal : 0);
						break;
					case SaveKeyType.Long:
						string strVal = PlayerPrefs.GetString(key.key, string.Empty);
						// An empty string means no long was stored as a string. The value is then
						// read as an int under the same key, with the default truncated to int.
						if (strVal.Length > 0)
						{
							val = long.Parse(strVal);
						}
						else
						{
							long defaultValL = key.defaultVal != null ? (long) key.defaultVal : 0;
							int defaultInt = (int)defaultValL;
							val = (long)PlayerPrefs.GetInt(key.key, defaultInt);
						}
						break;
					case SaveKeyType.Float:
						val = PlayerPrefs.GetFloat(key.key, key.defaultVal != null ? (float)key.defaultVal : 0.0f);
						break;
					default:
						val = PlayerPrefs.GetString(key.key, key.defaultVal != null ? (string)key.defaultVal : string.Empty);
						break;
				}

				SaveGame.SaveKeyValue saveVal = new SaveGame.SaveKeyValue();
				saveVal.Key = key.key;
				saveVal.Value = val;
				values.Add(saveVal);

			}
			catch (System.Exception e)
			{
				Debug.LogError("Error Loading: " + e.Message);
			}
		}

		yield return null;

		onComplete(values.ToArray());

	}

	public IEnumerator DoLoadOnline(System.Action<SaveGame.SaveKeyValue[]> onComplete, System.Action<string> onFail)
    {
        yield return null;
    }

	#endregion
	
	#region LEVEL_PREVIEW_TEXTURES

	public Texture2D GetPreviewImageForWorld(WorldInfo info)
	{
		return info.previewTexture;
	}
	
	#endregion

	/// <summary>
	/// Items listed in DLC_MAP are owned only if their mapped file exists in the working directory.
	/// Items not listed count as included.
	/// </summary>
	public ItemOwnershipState GetItemOwnershipStatus(string itemCommonID)
	{
		if(DLC_MAP.ContainsKey(itemCommonID))
		{
			string filePath = DLC_MAP[itemCommonID];

			if(File.Exists(Path.Combine(Path.GetFullPath("."), filePath)))
			{
				return ItemOwnershipState.Owned;
			}
			else
			{
				return ItemOwnershipState.NotOwned;
			}
		}

		return ItemOwnershipState.Included;
	}

	public IEnumerator DeleteCloudSave(System.Action onComplete, System.Action<string> onFailed)
	{
		yield break;
	}

	public void InitiateIAPPurchase(string itemID)
	{
	}

	public string GetWorldPlayedSaveKey(WorldInfo info)
	{
		return info.localFile.name;
	}

	public string GetStatusMessage()
	{
		if(ParseUser.CurrentUser != null)
		{
			return "Signed in as " + ParseUser.CurrentUser.Username;
		}
		else
		{
			return "Not Signed in.";
		}
	}

	/// <summary>
	/// Each button is a Hashtable with "label" and "OnClick", and "Size" appears only on the Play
	/// button. Which buttons appear depends on the browse mode and on the selected world.
	/// </summary>
	public List<Hashtable> GetButtonDataForWorldInfo(WorldInfo selectedWorld, WorldBrowseMode screenMode)
	{
		NGUIScreen_Worlds screen = NGUIManager.Instance().screen_Worlds;
		List<Hashtable> buttonData = new List<Hashtable>(6);
		switch(screenMode)
		{
		
			case WorldBrowseMode.BuiltIn:
				
				buttonData.Add(new Hashtable
				{
					{"Size", 45},
		            {"label", StringManager.GetString("menuPlay_play")},
		            {"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Play)}
		         });

                if(selectedWorld.hasLeaderboards)
                {
     		        buttonData.Add(new Hashtable
     		        {
     		             {"label", StringManager.GetString("menuPlay_leaderboard")},
     		             {"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Leaderboard)}
     		        });    
                }
				break;
				
			case WorldBrowseMode.LevelEditor:
				
				// Empty file name and folder identify the creation entry, which gets only the New
				// button.
				if(selectedWorld.localFile.name == string.Empty && selectedWorld.localFile.folder == string.Empty)
				{
					buttonData.Add(new Hashtable
					{
						{"label", StringManager.GetString("menuEditor_new")},
						{"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_New)}
					});
				}
				else
				{
		            buttonData.Add(new Hashtable
		            {
		                 {"label", StringManager.GetString("menuEdit_edit")},
		                 {"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Edit)}
		            });

					// Share, duplicate and delete are offered only for worlds that are not built
					// in.
					if(!selectedWorld.IsBuiltInWorld())
					{
			            buttonData.Add(new Hashtable
			            {
			                 {"label", StringManager.GetString("menuEdit_share")},
			                 {"OnClick", new UIEventListener.VoidDelegate(OnClick_Share)}
			            });

						buttonData.Add (new Hashtable
		            	{
		                	{"label", StringManager.GetString("menuEdit_duplicate")},
		                	{"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Duplicate)}
		            	});
                        
						buttonData.Add (new Hashtable
		            	{
		                	{"label", StringManager.GetString("menuEdit_delete")},
		                	{"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Delete)}
		            	});
					}
				}
				
				break;

            case WorldBrowseMode.UserWorlds:
                buttonData.Add(new Hashtable
                {
                     {"Size", 45},
                     {"label", StringManager.GetString("menuPlay_play")},
                     {"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Play)}
                });

                // A world whose folder is "loading" gets no Rate button.
                if(selectedWorld.localFile.folder != "loading")
                {
                    buttonData.Add(new Hashtable
                    {
                         {"label", StringManager.GetString("menuPlay_rate")},
                         {"OnClick", new UIEventListener.VoidDelegate(screen.OnClick_Rate)}           
                    });
                }

                break;
		}

		return buttonData;
	}

	/// <summary>
	/// Asks for confirmation, shows a modal progress dialog, then uploads the selected world. The
	/// upload callbacks close that dialog or replace it with an error.
	/// </summary>
	private void OnClick_Share(GameObject obj)
	{
		NGUIScreen_Worlds screen = NGUIManager.Instance().screen_Worlds;
		var selected = screen.worldBrowser.selectedWorldInfo;
		NGUIManager.Instance().Dialog("SHARE?", "Do you want to share this world?\nWorld Name:\n" + selected.name + "Description: " + selected.description, DialogType.OK_CANCEL,
		new GenericDialogMessage(()=>{

			NGUIManager.Instance().Dialog("PLEASE WAIT", "Uploading...", DialogType.NO_BUTTONS);
			StartCoroutine(SubmitModWorld(selected.localFile.folder, selected.localFile.name, OnUploadSuceeded, OnUploadFailed));

		}));
	}

	public delegate void ModWorldUploadFailed(string message);
    public delegate void ModWorldUploaded();
	
	/// <summary>
	/// Requires a definite sign-in. Loads the world to get its name and description, gzips the raw
	/// file bytes and uploads them as "&lt;worldName&gt;.gz", then registers the world through a
	/// cloud function. The id that function returns is saved back into the local file.
	/// </summary>
	private IEnumerator SubmitModWorld(string dir, string filename, ModWorldUploaded uploadedCallback, ModWorldUploadFailed failedCallback)
	{
		
        if(IsSignedIn() != true)
        {
            failedCallback("Must be signed in to share.");
            yield break;
        }

		string filePath = Path.Combine(dir, filename + ".xml");
		
		Debug.Log ("PATH: " + filePath);
		WorldSaveData worldSave = WorldSaveLoad.LoadFromFile(filename, true, dir );

		if(worldSave != null && worldSave.worldDef != null)
		{
			FileStream stream = File.Open(filePath, FileMode.Open);
			string worldName = worldSave.worldDef.worldName;
			
			if(stream.CanRead)
			{
				int bytesToRead = ((int)stream.Length);
				byte[] bytesUncompressed = new byte[bytesToRead];
				
				stream.Read(bytesUncompressed, 0, bytesToRead);
				stream.Close();

				byte[] bytes = Ionic.Zlib.GZipStream.CompressBuffer(bytesUncompressed);
				ParseFile pf = new ParseFile(worldName + ".gz", bytes, null);

				Task saveTask = pf.SaveAsync();
                while(!saveTask.IsCompleted)
				{
					yield return null;
				}

                if(!saveTask.IsFaulted && !saveTask.IsCanceled)
                {
                    // The server may rename the uploaded file, so the registration uses pf.Name as
                    // it stands after saving.
                    var fileName = pf.Name;
					Debug.Log ("uploaded filename: " + filename);   
					
                    Dictionary <string, object> setModParams = new Dictionary<string, object>();
					setModParams["fileName"] = fileName;
					setModParams["name"] = worldName;
					setModParams["description"] = worldSave.worldDef.worldDescription;
					// A world that was shared before passes its old id, so the registration refers
					// to the existing entry.
					if(worldSave.worldDef.communitySharedID != string.Empty)
					{
						setModParams["existingWorldID"] = worldSave.worldDef.communitySharedID;
					}
					
					
					Task<string> addModEntryTask =  ParseCloud.CallFunctionAsync<string>("submit_user_world", setModParams);
                    while(!addModEntryTask.IsCompleted)
                    {
					    yield return null;
				    }

                    if(!addModEntryTask.IsFaulted)
                    {
						
						worldSave.worldDef.communitySharedID = addModEntryTask.Result;
						Debug.Log ("communitySharedID: " + addModEntryTask.Result);
						
						//write to file so we can know how it was published
						WorldSaveLoad.SaveToFile(filename, dir, worldSave);
						
						if(uploadedCallback != null)
						{
							uploadedCallback();
						}

                        Debug.Log ("World submitted successfully.");
				    }
                    else
                    {
						if(failedCallback != null)
						{
							failedCallback("Couldn't share world. Please try again later.");
						}
                    }
				}
				else
				{
					failedCallback("Couldn't submit world - server error");
					Debug.Log ("World submission error! " + saveTask.Exception.Message);
				}
			}
            else
            {
                failedCallback("Couldn't open local file.");
                Debug.Log ("Couldn't open local file: " + filePath);
            }

            stream.Close();
		}
        else
        {
            failedCallback("Couldn't load world file: " + filePath);
        }
	}

	private void OnUploadSuceeded()
	{
		NGUIManager.Instance().DialogClose();
	}

	private void OnUploadFailed(string reason)
	{
		NGUIManager.Instance().Dialog("ERROR", "Sorry, there was an error sharing your world. Please make sure you're logged in, and try again later!", DialogType.OK);
	}

    private void WorldUploadSucceeded()
    {
        NGUIManager.Instance().DialogClose();
    }

    private void WorldUploadFailed(string message)
    {
        NGUIManager.Instance().DialogClose();
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_UploadFailure"), message, DialogType.OK);
    }

	/// <summary>
	/// Looks the argument up as a DLC_MAP key and returns the mapped file name, or an empty string
	/// when the key is absent.
	/// </summary>
	public string GetDLCHintFromFile(string fileName)
	{
		string returnVal = string.Empty;
		
		if(DLC_MAP.ContainsKey(fileName))
		{
			returnVal = DLC_MAP[fileName];
		}
		
		return returnVal;
	}

    public IEnumerator QueryDLCInfo()
    {
        yield break;
    } 
}
