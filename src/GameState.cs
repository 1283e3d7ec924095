/*
 * A single scene object that runs the whole game lifecycle. Start launches DoLoadSequence, which
 * sets up input, saves, platform, world objects and server data, then goes to the launch screen.
 * Worlds are entered through EnterGameMode, which loads a definition and leads to StartRound; the
 * player's death ends the round via RoundEnd, and NotifyPlayerRestart either replays it or returns
 * to the world a portal was entered from. Every state change passes through SetGameState so the
 * HUD, music and GUI follow mCurrentState. The shared fields worldDef, mSpawnManager, serverInfo,
 * portalSaveWorldState, inPortalWorld and returningFromPortalWorld decide which path each step
 * takes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.VR;
using Parse;
using Ionic.Zlib;
using UnityStandardAssets.ImageEffects;

public class GameState : MonoBehaviour {
	
	public const string IOS_APP_STORE_LINK = "http://studio.example/racethesun/";
	public static int LAYER_BUILDINGS = 10;
	public static int LAYER_GROUND = 12;
	public static int LAYER_CLOUDS = 14;
	public static int LAYER_GUISHIP = 17;
	public static int LAYER_NO_COLLISION = 18;
    public static string ENDGAME_SCREENSHOT_PATH { get { return Application.persistentDataPath + "/endgame.png"; } }
	public static string LEVELUP_SCREENSHOT_PATH { get { return Application.persistentDataPath + "/levelup.png"; } } 

	public delegate void OnFinishLoading();

	public static string VersionString = "1.455";
	/// <summary>
	/// Day code from the server, read by GetDateSeed. -1 means no server value yet, and GetDateSeed
	/// then fills it from the local day of year. It is static, so every instance shares it.
	/// </summary>
	private static long DateCode = -1;
	private const string emailDontAskKey = "email_dontask";

	// Level seed, used for daily level
	public int FixedSeed = -1;

	/// <summary>
	/// Milliseconds left in the current daily world, as the server reported them at
	/// timeLeftFetchedTime. -1 means unknown, and GetWorldTimeLeftMS passes that through unchanged.
	/// </summary>
	private long todaysWorldTimeLeftMS = -1;

	/// <summary>
	/// Built-in world definitions that PreLoadWorldDefs loads once at startup, keyed by local file
	/// name. EnterGameModeDelayed reads worlds flagged for optimized load from here instead of from
	/// disk.
	/// </summary>
	private Dictionary<string,WorldDefinition> preloadedWorldDefs = new Dictionary<string, WorldDefinition>();
	
	public Transform mPlayerStartPoint;
	public GameOptions mOptions = new GameOptions();
	
	[NonSerialized]
	public Player mPlayer;

	[NonSerialized]
	public CurrentRoundStats roundStats;
	
	[NonSerialized]
	public CameraMode currentCameraMode;

	public GameObject GoogleAnalyticsObjPrefab;
	private GameObject GoogleAnalyticsObj;

	public PlayerStats mStatsLogic;
	[NonSerialized]
	public PlayerCurrentStats mStats;
	
	/// <summary>
	/// Per-round script variables behind GetGameVar and SetGameVar. StartRound clears them, so no
	/// value carries from one round into the next.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, object> gameVars = new Dictionary<string, object>();
	
	public float mMaxSunAngle;
	public float mMinSunAngle;
	
	private bool bPlayingApocalypseMode;
	
	public AudioClip mAudio_GameOver;
	private bool disableLightFX = false ;

	public CurrentGameState mCurrentState;
	
	public WorldSpawnManager mSpawnManagerPrefab;
	
	public GameObject groundPrefab;
	public SunPivot SunPivotPrefab;
	
	private SunPivot mSunPivot;
	
	public GameObject mHorizonRoot;
	public GameObject mHorizon;

	public GameObject mGroundObject;

	public GameObject spawnErrorPrefab;

	public Player mPlayerPrefab;

	private GameObject NGUICam;
	
	
	public GameObject objectPreviewPrefab;
	
	public WorldEditor editorPrefab;
	
	public WorldEditor editor;

	// Email sign up AKA politely mugging yo'
	public bool bAskedForEmailThisSession = false;
	/// <summary>
	/// Counts only rounds that started with fresh stats; portal entries and returns do not add to
	/// it. ShouldShowEmailSubscriptionPopup reads it.
	/// </summary>
	private int mRoundsPlayedThisSession;
	
	private WorldSpawnManager mSpawnManager;
	
	public MusicGenerator mMusicGeneratorPrefab;
	public MusicGenerator mMusicGenerator;
	
	public float timeLeftFetchedTime;
	
	[NonSerialized]
	public Transform persistentObjectRoot;

	// The rift story module needs this
	public Transform spawnTemplateObjRoot;
	
	// Pointer to singleton game state object
	private static GameState m_Singleton;
	
	public GameObject ParseInitializer;
	
	public WorldSpawnManager spawnManager {
		get { return mSpawnManager; }
		set { mSpawnManager = value; }
	}
	
	public SunPivot sunPivot {
		get { return mSunPivot; }
		set { mSunPivot = value; }
	}

	private int RoundsPlayedThisSession {
		get {return mRoundsPlayedThisSession;}
		set {mRoundsPlayedThisSession = value;}
	}	
	
	[NonSerialized]
	public WorldDefinition worldDef;
	
	public RaceTheSunHUD mHudTemplate;
	private NGUIManager guiManager;

	public bool bNewVersionAvailable = false;
	public bool bFinishedVersionCheck = false;
	
	public GameEventAssetLibrary mAssetLibrary;
	
	private Vector3 mCameraStartPos;
	private Quaternion mCameraStartRot;
	
	public Transform cameraStartTransform;
	
	/// <summary>
	/// The quality-settings shadow distance, captured once in InitWorldObjects. StartRound restores
	/// it each round, so a change made during one round does not reach the next.
	/// </summary>
	private float shadowDistanceDefault;

	private float ShadowDistanceDefault {
		get { return shadowDistanceDefault; }
	}
	
	/// <summary>
	/// Null until InitDirectories sets it to a folder inside USER_DEFAULT_WORLD_DIR.
	/// </summary>
	public static string CACHED_WORLD_DIR = null;
    public static string BUILTIN_WORLD_DIR = "./Assets/Resources/Worlds/";
    public static string STEAM_CLOUD_DIR = "STEAMCLOUD" ;
	public static string USER_DEFAULT_WORLD_DIR = string.Empty;
	public static string USER_WORLD_DIR;
	public GameObject primaryCamera;
	
	public List<LocalWorldData> mAllGameTypes;

	public List<WorldInfo> mLocalPortalWorlds;
	                        
	
	private GameEnvironmentOverride gameOverrideParms;
	public GameEnvironmentOverride overrideParms {
		get { return gameOverrideParms; }
		set { gameOverrideParms = value ; }
	}

	[NonSerialized]
	public GameObject introBuilding;
	public TextMesh introTitleText;
	
	public GameObject OculusObjPrefab;
	public GameObject floatingTextPrefab;
	
	public Diffusion DiffusionObj;

	[NonSerialized]
	public GameObject OculusRootObj;
	[NonSerialized]
	public GameObject OculusLeftCam;
	
	[NonSerialized]
	public WorldInfo currentMasterWorldInfo;
	
	#region Native methods

	/// <summary>
	/// Drops the last five characters of the data path, then its final segment, and appends
	/// Documents. For example, "/a/b/Game.app/Data" becomes "/a/b/Game.app", then "/a/b", giving
	/// "/a/b/Documents". The path needs at least five characters and a slash.
	/// </summary>
	public static string GetiPhoneDocumentsPath()
	{
		string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
		path = path.Substring(0, path.LastIndexOf('/'));
		return path + "/Documents";
	}

	/// <summary>
	/// Linear search on localFile.name that returns the first match. It returns null when nothing
	/// matches, which includes a mode that was never added, such as Sunrise when it is not owned.
	/// </summary>
	public WorldInfo FindGameModeByFilename(string filename)
	{
		for (int i = 0 ; i < mAllGameTypes.Count ; i++)
			if (mAllGameTypes[i].localFile.name == filename)
				return mAllGameTypes[i];
		return null;
	}

	/// <summary>
	/// Rebuilds both lists from scratch on each call. Other methods look entries up by
	/// localFile.name ("Basic", "Apocalypse", "Labyrinth", and so on), so these names tie into save
	/// keys, leaderboard sync and preloading.
	/// </summary>
	public void InitializeGameModeList()
	{
		mAllGameTypes = new List<LocalWorldData>(7);
		mAllGameTypes.Add(new LocalWorldData("Race The Sun", "Steer your solar craft towards the sunset. Avoid shadows and darkness, and maximize points!", "Basic", BUILTIN_WORLD_DIR, true, true, true, ItemID.Undefined));
		mAllGameTypes.Add(new LocalWorldData("Apocalypse", "A mode that will truly test your skill!", "Apocalypse", BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_ApocalypseMode));	
		mAllGameTypes.Add(new LocalWorldData("Labyrinth", "Navigate a complex world of tunnels, obstacles, and puzzles, in this slow but intense mode.", "Labyrinth", BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_LabyrinthMode));
		
		// The Sunrise entry is added only when the platform reports the "Zen" item as owned;
		// otherwise a lookup of "Zen" returns null.
		bool zenDLCKnown = true;
		if (Platform.GetItemOwnershipStatus("Zen") != ItemOwnershipState.Owned)
			zenDLCKnown = false;
		
		if (zenDLCKnown)
			mAllGameTypes.Add(new LocalWorldData("Sunrise DLC", "Zone out in this special mode. No setting sun, no leaderboard - Just endless, relaxing flight.", "Zen", BUILTIN_WORLD_DIR, true, true, false));
		
		mAllGameTypes.Add(new LocalWorldData("Shared Events", string.Empty, "SharedEvents", BUILTIN_WORLD_DIR, false, true, true, ItemID.Undefined, false));
		
		// The Void entry's fifth argument follows whether this is a debug build, and its sixth
		// whether the game runs in the editor.
		bool debugVoidKnown = Debug.isDebugBuild;

		mAllGameTypes.Add(new LocalWorldData("The Void", "The default portal world.", "Void", BUILTIN_WORLD_DIR, debugVoidKnown, Application.isEditor, false));
		
		//Invisible Credits world
		mAllGameTypes.Add(new LocalWorldData("Credits", "Playable Race The Sun credits", "Credits", BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined, false));
		
		
		//Local portal worlds
		mLocalPortalWorlds = new List<WorldInfo>(3);
		// PortalWorldFailed loads entry 0 of this list as its fallback when a portal world cannot
		// be entered.
		mLocalPortalWorlds.Add(new LocalWorldData("The Void", string.Empty, "Void", BUILTIN_WORLD_DIR, false, false, false));
	}

	/// <summary>
	/// Compares the request with Analytics.isEnabled, so the helper object is created only on an
	/// off-to-on change and destroyed only on an on-to-off change. Two enabling calls in a row
	/// create one object; the flag is reassigned either way.
	/// </summary>
	public void SetAnalyticsEnabled(bool enabled)
	{
		if(enabled && !Analytics.isEnabled)
		{
			this.GoogleAnalyticsObj = Instantiate(GoogleAnalyticsObjPrefab);
			this.GoogleAnalyticsObj.transform.parent = persistentObjectRoot;
			Debug.Log("Anonymous statistics enabled.");
		}
		
		if(!enabled && Analytics.isEnabled)
		{
			Destroy(GoogleAnalyticsObj);
			Debug.Log("Anonymous statistics disabled.");
		}
		
		Analytics.isEnabled = enabled;
	}
	
	
	public void SettingsLoaded()
	{
	}
	
	public void SettingsSaved()
	{
		// Statistics are on only when "send_stats" is 1. Any other value, or a missing key
		// (default 0), turns them off.
		SetAnalyticsEnabled(SaveGame.GetInt("send_stats",0) == 1);
	}

	void Start()
	{
		Debug.Log("GameState.Start() called. Time: " + Time.realtimeSinceStartup );
		
		// hack: something happens after fullscreen mode because the screen isn't
		// set right. This hack should only be needed until the issue is fixed,
		// or until fullscreen is removed.
		if ( !Screen.fullScreen )
		{
			if ( Application.platform == RuntimePlatform.WindowsPlayer )
			{
				Screen.SetResolution( Screen.width, Screen.height, false ) ;
			}
		}
		
		// Set before the load coroutine starts, because InitPlatform and SpawnMusicGenerator later
		// parent persistent objects to this root.
		persistentObjectRoot = this.transform.parent;
		StartCoroutine(DoLoadSequence());
		Debug.Log ("Setting up Oculus rift...");
		SetupOculus();
		
		// Share results are sent to this GameObject, where OnCompleted and OnCancelled handle
		// them.
		DiffusionObj.eventReceiver = gameObject;
	}
	
	void OnCompleted(DiffusionPlatform platform){
		// Check the platform to see which platform(s) the user shared to
		if (Debug.isDebugBuild)
			Debug.Log("Share complete on " + platform);
	}
	
	void OnCancelled(){
		// Handle share cancels
	}

	public void Update()
	{
		// Controller hot-plug detection runs every 30th frame rather than every frame; at 60 fps
		// that is twice a second.
		if (Time.frameCount % 30 == 0)
			RTSInput.TestHotPlug();

        // Stays false here, so the debug-key block below runs only in debug builds.
        bool VRCamDebugReset = false;

        if (cInput.GetButtonDown("VRCamReset"))
        {
            InputTracking.Recenter();
        }
		
		if (Debug.isDebugBuild || VRCamDebugReset)
		{
			// Skipped while a UI text field has focus, so typing R, P or H into a field does not
			// reset saves, enter a portal or hide the HUD.
			if (!UICamera.inputHasFocus)
			{
				if (!UICamera.inputHasFocus && UnityEngine.Input.GetKeyDown(KeyCode.R))
				{
					SaveGame.DebugResetAll();
				}
				
				// Debug shortcut that enters a portal world mid-round. It acts only while playing
				// with a live player.
				if(mPlayer && mCurrentState == CurrentGameState.GS_Playing && UnityEngine.Input.GetKeyDown(KeyCode.P))
				{
					mPlayer.NotifyEnteringPortal();
					EnterPortalWorld();
				}

				if (UnityEngine.Input.GetKeyDown(KeyCode.H))
				{
					Debug.Log("toggling HUD");
					Camera hudCam = NGUIManager.Instance().gameObject.GetComponent<Camera>();
					if (hudCam)
						hudCam.enabled = !hudCam.enabled;
				}

			}
		}
		
		// Runs in every build and every state.
		CheckCheatCodeInput();
	}
	
	public void GetCameraStartCoords(out Vector3 position, out Quaternion rotation)
	{
		position = mCameraStartPos;
		rotation = mCameraStartRot;
	}

	void InitLanguage()
	{
		// english: SystemLanguage.English
		// Russian: SystemLanguage.Russian
		// French : SystemLanguage.French
		// spanish: SystemLanguage.Spanish
		// german : SystemLanguage.German
		// italian: SystemLanguage.Italian
		// portuguese: SystemLanguage.Portuguese
		
		StringManager.LoadStrings(SystemLanguage.English);
	}
	
	void InitGrowHeap()
	{
		//this will get rid of the garbage collection lag spike at the beginning of every round. it was creating a huge lag spike around 10 seconds into game mode
		// if you modify this, make sure to raise/lower the max heap size in player settings (at least until the heap size is taken out of there.)
		int growheapsize = 20;
		
		// Allocates 20 × 1024 = 20,480 arrays of 1,024 bytes each, about 20 MiB, then drops every
		// reference by clearing tmp.
		object[] tmp = new object[1024*growheapsize];
		
		for (int i = 0; i < tmp.Length; i++)
		{
			tmp[i] = new byte[1024];
		}
		
		tmp = null;
	}
	
	/// <summary>
	/// Falls back to persistentDataPath when the Documents folder is missing, then creates
	/// RaceTheSunWorlds and its CachedCommunityWorlds subfolder if they do not exist.
	/// USER_WORLD_DIR starts equal to the default folder. This has to run before any world file is
	/// read or cached.
	/// </summary>
	void InitDirectories()
	{		
		string mydocs_path;
		
		mydocs_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
		
		if ( !System.IO.Directory.Exists( mydocs_path ) )
		{
			Debug.Log("Couldn't find Documents directory for creating user levels, falling back to: " + Application.persistentDataPath);
			mydocs_path = Application.persistentDataPath ;
		}
		
		GameState.USER_DEFAULT_WORLD_DIR = Path.Combine(mydocs_path, "RaceTheSunWorlds");
		CACHED_WORLD_DIR = Path.Combine(GameState.USER_DEFAULT_WORLD_DIR, "CachedCommunityWorlds");
			
		bool wasUserWorldDirCreated = true;
		
		if ( !Directory.Exists( USER_DEFAULT_WORLD_DIR ) )
		{
			Debug.Log("Creating user world directory: " + USER_DEFAULT_WORLD_DIR ) ;
			Directory.CreateDirectory( USER_DEFAULT_WORLD_DIR ) ;
			Debug.Log("..Done");
		}
		if ( !Directory.Exists( CACHED_WORLD_DIR ) )
		{
			Debug.Log("Creating world cache directory" );
			Directory.CreateDirectory( CACHED_WORLD_DIR ) ;
			Debug.Log("..Done");
		}
		USER_WORLD_DIR = USER_DEFAULT_WORLD_DIR;
			
		Debug.Log ("User World Directory: " + USER_WORLD_DIR);
	}
	
	void InitWorldObjects()
	{
		shadowDistanceDefault = QualitySettings.shadowDistance;

		// This component is the script context that StartRound passes to the "GameStart" event.
		scriptComponent = gameObject.AddComponent<SpawnObjectScriptBase>();

		Debug.Log ("version: " + VersionString);
		
		introBuilding = GameObject.Find("introbuilding");

		// The HUD is instantiated before RaceTheSunHUD.Instance().Init() so that Instance has an
		// object to find.
		Instantiate(mHudTemplate);
		
		RaceTheSunHUD.Instance().Init();

		// The camera's start pose is captured here and later handed out by GetCameraStartCoords.
		mCameraStartRot = cameraStartTransform.rotation;
		mCameraStartPos = cameraStartTransform.position;

		InitBloom();
		
		// Create a new sunPivot
		mSunPivot = Instantiate(SunPivotPrefab.gameObject, Vector3.zero, SunPivotPrefab.transform.rotation).GetComponent<SunPivot>();
		mSunPivot.Init();
		
		ReadCommandlineArgs();

		InitializeGameModeList();
	}

	/// <summary>
	/// With useOptimizedBloom fixed at false, the standard Bloom is enabled and BloomOptimized is
	/// disabled. Either one is left alone if the camera lacks it.
	/// </summary>
	void InitBloom()
	{
		Bloom cameraBloomSettings = (Bloom) primaryCamera.GetComponent("Bloom");
		BloomOptimized cameraBloomOptimizedSettings = (BloomOptimized) primaryCamera.GetComponent("BloomOptimized");
		
		bool useOptimizedBloom = false;
		
		if (cameraBloomSettings)
			cameraBloomSettings.enabled = !useOptimizedBloom;
		if (cameraBloomOptimizedSettings)
			cameraBloomOptimizedSettings.enabled = useOptimizedBloom;
		
	}

	void InitAudioSettings() {

		Debug.Log( "Speaker mode: " + AudioSettings.speakerMode ) ;

	}

	/// <summary>
	/// Runs once from Start and spans many frames. Save data must be loaded before anything that
	/// reads it: the vsync flag, stats, leaderboard sync and options. World objects and the game
	/// mode list must exist before preloading and before the launch screen. Server info is fetched
	/// before the highscore sync, which needs serverInfo. loadSequenceDone is set only at the very
	/// end.
	/// </summary>
	IEnumerator DoLoadSequence()
	{
		float startTime = Time.realtimeSinceStartup ;
		Debug.Log("Loading Race the Sun version: " + VersionString);
		
		// So the game can run while the options menu is active
		Time.timeScale = 1.0f;
		
		RTSInput.InitializeInput();
		
		InitAudioSettings() ;
		
		NGUICam = GameObject.Find("NGUICamera");
		if (NGUICam)
		{
			guiManager = NGUICam.GetComponent<NGUIManager>();
			// remove the default listener on the UICamera
			Destroy(guiManager.gameObject.GetComponent<AudioListener>());
			guiManager.Init();
		}
		
		// have to wait to make sure the scene fully loads 
		yield return null ;
		// Two frames pass so the scene finishes loading before the launch screen's startup init.
		yield return null ;
		NGUIManager.Instance().screen_Launch.DoStartupInit() ;

		SaveGame.Init();
		
		Debug.Log("Init Directories");
		InitDirectories();

		Debug.Log("Init Platform");
		InitPlatform();
		Debug.Log("Init Language");
		InitLanguage();
		Debug.Log("Init Grow Heap");
		InitGrowHeap();

		// Polls once per frame until the platform's nullable sign-in result has a value. True and
		// false both end the wait.
		while(!Platform.IsSignedIn().HasValue)
			yield return null;
		
		if (Debug.isDebugBuild)
			Debug.Log("Platform IsSignedIn() has value: " + Platform.IsSignedIn());
		
		NGUIManager.Instance().screen_Launch.LoginFinished();

		//Load Local File
		Dictionary<string,object> localData = null;
		// Waits for the local load to finish. localData stays null if the callback never runs.
		yield return StartCoroutine(Platform.DoLoadLocal(delegate(SaveGame.SaveKeyValue[] keys) { localData = SaveGame.KeyListToDictionary(keys); }));
		
		Debug.Log("Current Resolution: " + Screen.currentResolution.width + "," + Screen.currentResolution.height + " Window size: " + Screen.width + "," + Screen.height);

		// Cloud loading is tried only when the platform supports it and "disable_cloud_save" is
		// absent or 0; null local data also counts as allowed. On success, local and cloud data
		// are merged before loading; on failure, local data alone is loaded.
		if (Platform.SupportsSaveToCloud() && (localData == null || !localData.ContainsKey("disable_cloud_save") || (int)localData["disable_cloud_save"] == 0))
		{
			//Load Online File
			Dictionary<string,object> onlineData = null;
			yield return StartCoroutine(Platform.DoLoadOnline(delegate(SaveGame.SaveKeyValue[] keys)
				{ 
				onlineData = SaveGame.KeyListToDictionary(keys);
				//MERGE
				Dictionary<string, object> mergedData = SaveGame.MergeSaveDataDictionary(localData, onlineData);
				SaveGame.Load(mergedData);
				Debug.Log("Loaded and merged online save file.");
			}, delegate(string failReason)
			{
				//No cloud save file, use local.
				Debug.Log("Didn't load cloud save. Reason: " + failReason);
				SaveGame.Load(localData);
			}));
		}
		else
		{
			SaveGame.Load(localData);
		}
		
		// Attempt to disable VSync - effect may not apply to some platforms.
		if (SaveGame.GetInt("disable_vsync",0) == 1)
			QualitySettings.vSyncCount = 0;
		
		Debug.Log("Initializing Cylelin User...");
		CylelinUser.Instance();

		InitParse() ;

		InitWorldObjects();

		yield return StartCoroutine(Platform.QueryDLCInfo());
		
		MovementManager.init();
		
		GameEventStateManager.Init() ;
		
		//Preload all optimized worlds for instant load.
		PreLoadWorldDefs();
		
		Debug.Log ("Loading launch screen...");
		// At this point CleanupWorld finds no world. The call sets the launch-screen state without
		// the intro fade.
		GotoLaunchScreen(false);
		
		if(!disableLightFX)
			AlienFXInterface.Init();
		
		Debug.Log("Initializing GameState.mStats");
		mStats = new PlayerCurrentStats();
		mStatsLogic.InitializeStats(mStats);
		if (mStats == null) {
			Debug.LogError("GameState.mStats was null after initialization!");
		}
		
		// Before entering the main menu, request a server date.
		yield return StartCoroutine(Platform.GetServerInfo(OnServerInfoReceived, OnServerInfoFailed));

		// see if the leaderboard has higher scores than currently in the save file. if it does, update the save file
		yield return StartCoroutine(SyncLocalHighscoresWithLeaderboard(false));
		
		Debug.Log ("Loading options...");
		// save = false reads the stored volumes into mOptions.
		SerializeOptions(false);

		SpawnMusicGenerator();
		
		mMusicGenerator.SetGameState(CurrentGameState.GS_LaunchScreen);

		// With the shown constants this is "1.455_drmfree".
		String buildType = VersionString + "_" + GetSkuCode() ;
		
		Analytics.Init( buildType );
		Analytics.TrackPageView("GameLaunch");
		
		// Get the white/black sprite texture
		WorldSpawnManager.StaticInit() ;
		RTSInput.UpdateUIControllerStrings() ;
		
		if (mStats == null) {
			Debug.LogError("GameState.mStats was null at the end of DoLoadSequence()");
		}

		// need to make the loading screen go for at least some minimum amount of time
		// because some of the operations above return instantly due to platform locks.
		// this should not be a problem since it should occur at program start
		
		// add in some extra so the totem building spins around all the way
		startTime -= 2f ;

		RTSInput.TestForNewController();
		
		float timeDiff = Time.realtimeSinceStartup - startTime ;
		float logoTimeLeft = 4f - timeDiff ;
		if ( logoTimeLeft > 0 )
		{			
			yield return new WaitForSeconds( logoTimeLeft ) ;
		}
		
		NGUIManager.Instance().screen_Launch.FadeOutSplashScreen();
		
		// Static flag, set only after the splash starts fading out.
		loadSequenceDone = true;

		Debug.Log ("Load Sequence Done. Time: " + Time.realtimeSinceStartup + "load sequence time: " + timeDiff);
	}

	/// <summary>
	/// Runs the three built-in modes one after another, each finishing before the next starts.
	/// force re-queries modes whose local all-time score is already nonzero.
	/// </summary>
	public IEnumerator SyncLocalHighscoresWithLeaderboard(bool force)
	{
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Basic", force));
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Apocalypse", force));
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Labyrinth", force));
	}

	private IEnumerator UpdateLocalKeysAndScoresFromLeaderboard(string worldName, bool force)
	{
		long dailyScore = 0;
		long alltimeScore = 0;
		// Nothing is fetched unless local scores exist for the level and the server info is known. Without force, the
		// leaderboard is queried only when the local all-time score is 0.
		bool hasLocalScores = SaveGame.GetLocalScoresForLevel(worldName, out dailyScore, out alltimeScore);
		if(hasLocalScores && serverInfo != null)
		{
			if (alltimeScore == 0 || force) {
			Debug.Log("Update local keys/scores for " + worldName + " fro leaderboard.");
			WorldInfo worldInfo = mAllGameTypes.Find(delegate(LocalWorldData info) {
				return info.localFile.name == worldName;
			});
			// Only a positive rank with a higher server score raises the local all-time value,
			// which is written under the mode's all-time key; the daily key is not written.
			// Example: local 0, server rank 12 with 5,400, so local becomes 5,400. An unknown name
			// gives no save keys and nothing is written.
			yield return StartCoroutine(Platform.GetRank(worldInfo, LeaderboardType.AllTime, delegate(int rank, long score) {
				if (rank > 0 && alltimeScore < score) {
					alltimeScore = score;
					string alltimeKey = string.Empty;
					string dailyKey = string.Empty;
					if (GetSaveKeysForLevel(worldInfo, out alltimeKey, out dailyKey))
						SaveGame.SetLong(alltimeKey, alltimeScore);
				}
			}));
			}
		}
		// Once the all-time score is positive, whether local or fetched, the level's played key is
		// set to 1. An empty key name skips this.
		string keyName = WorldBrowser.GetSaveKeyForLevelName(worldName);
		if (alltimeScore > 0 && !string.IsNullOrEmpty(keyName)) {
			SaveGame.SetInt(keyName, 1);
		}
	}
	
	/// <summary>
	/// Only worlds with optimizedLoad are read, from "&lt;name&gt;_optimized" in the built-in
	/// folder, and each is stored under its plain name. Dictionary.Add throws on a duplicate key,
	/// so this must run only once per session.
	/// </summary>
	private void PreLoadWorldDefs()
	{
		for (int i = 0 ; i < mAllGameTypes.Count ; i++)
		{
			WorldInfo info = mAllGameTypes[i];
			
			if (info.optimizedLoad)
			{
				string levelFileName = info.optimizedLoad ? (info.localFile.name + "_optimized") : info.localFile.name;
				
				//Preload world def
				preloadedWorldDefs.Add(info.localFile.name, WorldSaveLoad.LoadFromFile(levelFileName, false, BUILTIN_WORLD_DIR, false).worldDef);
			}
		}
	}

	/// <summary>
	/// Arguments must match exactly. "disable_lightfx" stops AlienFXInterface.Init later in
	/// DoLoadSequence. This runs after SaveGame.Load, so a reset also clears the save data already
	/// loaded.
	/// </summary>
	private void ReadCommandlineArgs()
	{
		string[] argArray = Environment.GetCommandLineArgs();

		for (int i = 0; i < argArray.Length; i++)
		{
			// A "reset" argument wipes PlayerPrefs and the save data already loaded from them.
			if (argArray[i] == "reset")
			{
				Debug.LogWarning("Resetting playerprefs and settings!");
				PlayerPrefs.DeleteAll();
				SaveGame.ResetKeys();
				PlayerPrefs.Save();
			}

			if (argArray[i] == "disable_lightfx")
			{
				disableLightFX = true ;
			}
		}

		Debug.Log("Commandline: " + Environment.CommandLine);
		NativeInterface.DoNativeInit();
	}
	
	//Find the singleton object
	public static GameState Instance()
	{
		// Caches the first GameState found in the scene. If none exists, it returns null and
		// searches again on the next call.
		if (m_Singleton == null)
		{
			m_Singleton = (GameState)FindObjectOfType(typeof(GameState));
		}
		return m_Singleton;
	}
	
	public void SerializeOptions(bool save)
	{
		// Volumes are stored as whole percentages: 0.8 becomes 80 and reads back as 0.8, while
		// 0.756 is cut to 75 and reads back as 0.75.
		int musicVol = (int)(mOptions.mMusicVolume*100);
		int sfxVol = (int)(mOptions.mSfXVolume*100);
		
		SaveGame.SerializeItem(ref musicVol, "opt_music_volume", save, 100);
		SaveGame.SerializeItem(ref sfxVol, "opt_sfx_volume", save, 100);

		// On load, the values read replace mOptions. On save, the whole save file is written
		// afterwards.
		if(!save)
		{
		mOptions.mMusicVolume = musicVol/100.0f;
		mOptions.mSfXVolume = sfxVol/100.0f;
		}
		
		// Perform the save
		if (save)
		{
			SaveGame.Save (false, false, false);
		} 
	}
	
	/// <summary>
	/// Maps the pivot's z angle linearly from [min, max] to [0, 1]: with min 10, max 50 and z 30,
	/// the result is 0.5. eulerAngles.z lies in 0–360, and the result is not clamped. Returns 0
	/// when there is no pivot.
	/// </summary>
	public float GetRotationPct()
	{
		if(!sunPivot)
			return 0;
		return (sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle) / (mMaxSunAngle-mMinSunAngle);
	}
	
	public WorldSpawnManager SpawnManager()
	{
		return mSpawnManager;
	}
	
	/// <summary>
	/// Waits each frame until the sun has set or the pivot is gone. It is started and stopped by
	/// name, so RoundEnd and NotifyPlayerDied can stop it.
	/// </summary>
	IEnumerator DoRoundProgressionSequence()
	{
		//Wait until the sun is set before fading the screen?
		while(sunPivot && !sunPivot.SunIsSet())
			yield return null;
		
		yield return null ;
	}
	
	//For tracking state changes
	private void SetGameState(CurrentGameState state)
	{
		// The one place the state changes. The HUD, music and GUI manager are told in that order;
		// music and GUI are told only if they exist.
		mCurrentState=state;
		RaceTheSunHUD.Instance().SetState(state);
		if(mMusicGenerator)
			mMusicGenerator.SetGameState(state);
		//This seems strange, but the current NGUIManager requires 
		//that the state be activated before any events are triggered
		//However we don't want the barebone kinematics to tick on the NGUIManager.
		if(guiManager)
			guiManager.NotifyStateChange(state);
		
	}
	
	[NonSerialized]
	private bool bPaused = false;
	
	/// <summary>
	/// Acts only when the value changes. Pausing sets timeScale to 0, which also halts scaled waits
	/// such as CountRoundTimePlayed, and pauses all audio; unpausing restores 1. The pause menu
	/// opens only during play.
	/// </summary>
	public void SetPaused(bool paused) {
		if (paused != bPaused)
		{
			bPaused = paused;
			
			if (mPlayer != null)
			{
				mPlayer.SetPaused(paused);
			}
			
			if (paused)
			{
				Time.timeScale = 0f;
				
				if (mCurrentState == CurrentGameState.GS_Playing)
				{
					NGUIManager.Instance().gameHUD.ActivatePause();
				}
				
				if (mPlayer != null)
				{
					NGUIManager.Instance().screen_Objectives.UpdateSelectedAbilities(mPlayer);
				}
			}
			else
			{
				Time.timeScale = 1f;
				
				if (mCurrentState == CurrentGameState.GS_Playing)
				{
					NGUIManager.ActivateCodeEvent("Pause_Deactivate");
				}
			}

			AudioListener.pause = paused;
		}
	}

	public void TogglePause() {
		SetPaused(!bPaused);
	}
	
	public void SetSystemOverlayActive (bool active) {

		Debug.Log("SetSystemOverlayActive: " + active);

		// A dialog on screen during play means the game is already paused, so closing the overlay
		// then leaves it paused. Opening the overlay always pauses.
		bool isAlreadyPaused = mCurrentState == CurrentGameState.GS_Playing && NGUIManager.DrawingDialog();

		if (active || (!active && !isAlreadyPaused))
			GameState.Instance ().SetPaused (active);
		
		if (!active)
			NGUIManager.DeactivateStandardUIDialog ();
		else
			NGUIManager.ActivateStandardUIDialog ();
	}
	
	public bool Paused()
	{
		return bPaused;
	}

	/// <summary>
	/// The editor is always created. The state becomes GS_EditMode unless loading the override file
	/// fails, in which case this returns false.
	/// </summary>
	bool StartEditMode()
	{
		Debug.Log("starting edit mode.");
		bool createSuccess = true;
		
		editor = Instantiate(editorPrefab.gameObject).GetComponent<WorldEditor>();
		editor.Init();
		
		if (overrideParms != null && overrideParms.fileName != null)
			createSuccess = editor.LoadWorldDef(overrideParms.fileName, overrideParms.filePath, overrideParms);

		if (createSuccess)
		{

			SetGameState(CurrentGameState.GS_EditMode);
		}
		
		return createSuccess;

	}

	public void EndEditMode(bool gotoLaunchScreen = true)
	{
		if (editor != null)
		{
			Destroy (editor.gameObject);
		}
		
		if (gotoLaunchScreen)
		{
			GotoLaunchScreen(false);
			NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.LevelEditor);
		}
	}

	/// <summary>
	/// DestroyImmediate removes the optimized scene root and the spawn manager at once instead of
	/// at the end of the frame, so a world loaded in the same frame never meets the old objects.
	/// StartRound creates a new spawn manager.
	/// </summary>
	public void CleanupWorld() 
	{
		OptimizedScene optimizedScene = FindObjectOfType<OptimizedScene>();
		
		if (optimizedScene)
		{
			DestroyImmediate(optimizedScene.gameObject);
		}

		if(mSpawnManager)
		{
			mSpawnManager.CleanupWorld(true);
			DestroyImmediate(mSpawnManager.gameObject ) ;
		}
		
		if (worldDef != null)
		{
			worldDef.Cleanup();
			worldDef = null;
		}
	}
	
	//A consistent method that gets called anytime the player returns to the launch screen
	public void GotoLaunchScreen(bool doTransitionFlash)
	{
		//Always cleanup the world, even if its an editor world.
		portalSaveWorldState = null;
		// Portal state is cleared along with the world, so a later restart cannot send the player
		// back to a world they left.
		inPortalWorld = false;
		
		CleanupWorld();
		
		if (mMusicGenerator != null)
			mMusicGenerator.StopAll();
		
		// When override parameters name a file, the editor opens instead of the launch screen, and
		// the overrides are used up.
		if (overrideParms != null && overrideParms.fileName != null)
		{
			StartEditMode();
			overrideParms = null;
		}

		else
		{
			SetGameState(CurrentGameState.GS_LaunchScreen);
			
			if (doTransitionFlash)
				RaceTheSunHUD.Instance().DoIntroFade();
		}
	}
	
	public void NotifyReturnedToMainMenu()
	{
	}

	public void BetweenRoundRelayCheck()
	{
	}
	
	/// <summary>
	/// 60,000 × 60 × 24 = 86,400,000, which fits in an int and is widened to long on return.
	/// </summary>
	public static long MsPerDay()
	{
		int msPerMin = 60000;
		int msPerHour = msPerMin * 60;
		int msPerDay = msPerHour * 24;
		return msPerDay;
	}

	public void OnServerInfoReceived(CurrentServerInfo info)
	{
		// Assigned before the null check, so a null reply clears serverInfo, and leaderboard sync
		// then skips every mode.
		this.serverInfo = info;
		if (info == null)
		{
			Debug.LogError("ServerInfo was null!");
			return;
		}
		
		if (serverInfo.portalWorld != null)
			portalWorldData = serverInfo.portalWorld;

		todaysWorldTimeLeftMS = serverInfo.dateTimeLeft;
		timeLeftFetchedTime = Time.time;
 
		DateCode = serverInfo.dateCode;
		NGUIManager.Instance().BroadcastMessage("OnServerDateUpdated", SendMessageOptions.DontRequireReceiver) ;
		
		Platform.SetLeaderboardDailyIndex(serverInfo.leaderboardIndex);
		
		// Stopped and started by name, so only one polling loop runs however often server info
		// arrives.
		StopCoroutine("UpdateTimeThread");
		StartCoroutine("UpdateTimeThread");

		if (serverInfo.portalWorld != null)
			StartCoroutine(Platform.DownloadPortalLevel());
	}
	
	public long GetWorldTimeLeftMS()
	{
		// Elapsed time is cut to whole seconds before multiplying. Fetched at Time.time 100 with
		// 3,600,000 ms left, at 112.7 sinceMS is 12,000 and the result is 3,588,000.
		long sinceMS = (long)(Time.time-timeLeftFetchedTime) * 1000;
		if (todaysWorldTimeLeftMS == -1) return -1;
		return todaysWorldTimeLeftMS - sinceMS;
	}
	
	/// <summary>
	/// Checks every 10 scaled seconds, so it stalls while paused. Once the countdown goes negative,
	/// it requests server info again; that callback restarts this loop. An unknown time (-1) is
	/// skipped.
	/// </summary>
	IEnumerator UpdateTimeThread()
	{
		while (true)
		{ 
			long timeLeft = GetWorldTimeLeftMS();
			if (timeLeft != -1)
			{
				if (timeLeft < 0) // daily world has expired - get new information
				{
					// GetServerInfo will update GetWorldTimeLeftMS with current time (MS)
					yield return StartCoroutine(Platform.GetServerInfo(OnServerInfoReceived, OnServerInfoFailed));
				}
			}
			yield return new WaitForSeconds(10);
		}
	}
	
	public void OnServerInfoFailed(string message)
	{
		Debug.LogWarning("Couldnt' get server Info! Error: " + message);
	}

	void RoundEnd()
	{
		// A second end-of-round call while already in GameOver does nothing.
		if (mCurrentState != CurrentGameState.GS_GameOver)
		{
			SetGameState(CurrentGameState.GS_GameOver);
			mPlayer.EndRound();
			sunPivot.EndRound();
			StopCoroutine("DoRoundProgressionSequence");
		}
	}

	public void NotifyPlayerDied()
	{
		StopCoroutine("DoRoundProgressionSequence");
		RoundEnd();
	}

	/// <summary>
	/// Builds and starts a round from the current worldDef. worldDef and mSunPivot must already be
	/// set, which EnterGameModeDelayed and InitWorldObjects ensure. The spawn manager must start
	/// the round before mPlayer can be read from it. The state becomes GS_Playing only after the
	/// stats, sun, HUD and music are reset.
	/// </summary>
	public void StartRound(bool quickRestart = false)
	{
		introTitleText.text = worldDef.worldName;
		
		gameVars.Clear();
		
		QualitySettings.shadowDistance = shadowDistanceDefault;
		
		// Entering or returning from a portal keeps the running round stats and the session count,
		// so the detour counts as part of the master world's round.
		bool fetchNewStats = !inPortalWorld && !returningFromPortalWorld;
		if (fetchNewStats)
		{
			roundStats = new CurrentRoundStats();
			if (Debug.isDebugBuild)
				Debug.Log("Reset Round Stats!");
			roundStats.roundStartTime = Time.time;
		}
		
		
		// CleanupWorld destroys the spawn manager, so a new one is created whenever none exists.
		if (!mSpawnManager)
		{
			mSpawnManager = Instantiate(mSpawnManagerPrefab.gameObject,new Vector3(0f,0f,0f), Quaternion.identity ).GetComponent<WorldSpawnManager>() ;
		}

		GameEventStateManager.Instance().Reset(worldDef);
		mSpawnManager.StartRound(worldDef);
		
		mPlayer = mSpawnManager.player;

		mSunPivot.SetPlayer(mPlayer);
		
		if (fetchNewStats)
		{
			mStatsLogic.ResetRound(mStats);
			int startMultiplier = mPlayer.GetStartMultiplier();
			roundStats.multiplier = startMultiplier;
			// need to fetch it again because the roundstats gets replaced here, and we just
			// set the round stats multiplier
			mStatsLogic.UpdateStat(mStats, PlayerStatType.MultiplierReached, startMultiplier);
			roundStats.currentRoundMaxMultiplier = startMultiplier;
		}
		

		sunPivot.ResetRound(worldDef);
		
		mPlayer.ResetHud();
		
		mStatsLogic.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);
		
		RaceTheSunHUD.Instance().DoIntroFade();
		
		System.GC.Collect();

		primaryCamera.GetComponent<AudioSource>().Stop() ;
		
		mPlayer.MusicGenerator().StartRound();
		
		GameEventStateManager.Instance().ExecuteEvent("GameStart", scriptComponent);

		SetGameState(CurrentGameState.GS_Playing);
		
		if (fetchNewStats)
		{
			mRoundsPlayedThisSession++;
		}
		
		sunPivot.BeginRound();
		
		// The title is shown only when the round starts in stage 0.
		introTitleText.gameObject.SetActive(mSpawnManager.CurrentStage() == 0);
		
		Analytics.TrackEvent ("Gameplay", "Started_Round");
		
		// Started by name; it ends on its own once the state leaves GS_Playing.
		StartCoroutine("CountRoundTimePlayed");
		
		StartCoroutine("DoRoundProgressionSequence");
		
		StartCoroutine(GetInWorldPlayerHighscores(mSpawnManager.ShowScoreMarkers));
	}
	
	/// <summary>
	/// Adds one SecondsPlayed per scaled second while playing. It counts nothing while paused,
	/// since timeScale is then 0.
	/// </summary>
	IEnumerator CountRoundTimePlayed()
	{
		while (Instance().mCurrentState == CurrentGameState.GS_Playing)
		{
			yield return new WaitForSeconds(1);
			mStatsLogic.UpdateStat(mStats, PlayerStatType.SecondsPlayed, 1);
		}
	}
	
	public void NotifyPlayerRestart()
	{
		// Acts only in GameOver. After dying in a portal world, restart reloads the saved master
		// world from its default start with no overrides. Otherwise the same worldDef restarts
		// through StartRound.
		if (mCurrentState == CurrentGameState.GS_GameOver)
		{
			if (overrideParms != null)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Restarting with override parms: " + overrideParms.startStageIndex);
			}

			if(portalSaveWorldState != null)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Returning to world from portal: " + portalSaveWorldState.worldInfo.name);

				inPortalWorld = false;
				CleanupWorld();

				overrideParms = null;
				
				WorldInfo info = portalSaveWorldState.worldInfo;
				portalSaveWorldState = null;
				
				EnterGameMode(info, null, null);
			}
			else
				StartRound(true);
		}
	}
	
	public void EnterGameMode(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccesss, OnFinishLoading onFailed = null)
	{
		StartCoroutine(EnterGameModeDelayed(worldInfo, OverrideParms, onSuccesss, onFailed));
	}
	
	/// <summary>
	/// Loads a world and starts a round. Cached or file data goes through PostLoadWorldDef.
	/// Optimized worlds take the preloaded definition plus an additive scene. The loading dialog is
	/// closed either way. onSuccess runs after the round has started; onFailed runs when no
	/// definition results.
	/// </summary>
	IEnumerator EnterGameModeDelayed(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccess, OnFinishLoading onFailed = null)
	{
		float startTime = Time.realtimeSinceStartup;

		NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nLoading world file...") ;
		
		// Two frames pass so the loading dialog is drawn before the synchronous file load.
		yield return null;
		yield return null;

		if (mStats == null) {
			Debug.LogWarning("GameState.mStats was null in EnterGameModeDelayed!");
		}
		
		overrideParms = OverrideParms;
		Powerup.ResetAllPowerupsList();
		
		if (OverrideParms != null && Debug.isDebugBuild)
			Debug.Log ("Entering game mode with overrideParms. Region: " + OverrideParms.startStageIndex);

		//Mark world as played
		string saveKey = string.Empty;

		saveKey = WorldBrowser.GetSaveKeyForLevel(worldInfo);
		// Only the first entry into a world sets its played key and marks the world list dirty.
		if (SaveGame.GetInt(saveKey, 0) == 0)
		{
			NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
			SaveGame.SetInt(saveKey, 1);
		}
		
		//Check if this is apocalypse mode.
		bPlayingApocalypseMode = worldInfo.IsBuiltInWorld() && worldInfo.localFile.name.Contains("Apocalypse");
		
		bool useOptimization = false;
		
		useOptimization = worldInfo.optimizedLoad;

		if (!useOptimization)
		{
			//Load from file
			WorldSaveData save = null;

			// Data already held on the WorldInfo is used in preference to reading the file.
			if (worldInfo.cachedWorldData != null)
				save = worldInfo.cachedWorldData;
			else
				save = WorldSaveLoad.LoadFromFile(worldInfo.localFile.name, false, worldInfo.localFile.folder, false);
			
			NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nInitializing world...");
			
			yield return null;
			yield return null;

			//Does ALL post loading processing except splitting levels and baking textures.
			WorldSaveLoad.PostLoadWorldDef(save.worldDef, false);
			worldDef = save.worldDef;
		}
		else
		{
			worldDef = preloadedWorldDefs[worldInfo.localFile.name];
			
			if (worldDef == null)
			{
				Debug.LogError("Couldn't find precached worldDef for :" + worldInfo.localFile.name);
				yield break;
			}
			
			Debug.Log("Load optimized level");
			// Adds the scene named after the world's file to the open scene; the yielded frame
			// lets it load before PostLoadWorldScene.
			Application.LoadLevelAdditive(worldInfo.localFile.name);
			yield return null;
			worldDef = WorldSaveLoad.PostLoadWorldScene(worldDef);
		}
		
		NGUIManager.Instance().DialogClose() ;
		
		if (worldDef != null)
		{
			// Portal worlds leave currentMasterWorldInfo unchanged, so leaderboards, highscore
			// markers and returns still refer to the world the player came from.
			if (!inPortalWorld)
				currentMasterWorldInfo = worldInfo;
			
			GotoModeStart();
			
			float loadTime = Time.realtimeSinceStartup - startTime;
			Debug.Log ("Level load time: " + loadTime);
			
			if (onSuccess != null)
				onSuccess();
		}
		else
		{
			if (onFailed != null)
				onFailed();
		}
	}

	/// <summary>
	/// Only the built-in Basic, Apocalypse and Labyrinth worlds have keys. Anything else, including
	/// null, returns false with both keys empty.
	/// </summary>
	public bool GetSaveKeysForLevel(WorldInfo worldInfo, out string alltime, out string daily)
	{
		bool successful = true;
		alltime = string.Empty;
		daily = string.Empty;
		
		if (worldInfo != null) 
		{
			if (worldInfo.IsBuiltInWorld()) 
			{
				if (worldInfo.localFile.name == "Basic")
				{
					alltime = "BasicHighscore";
					daily = "BasicDailyHighscore";
				}
				else if (worldInfo.localFile.name == "Apocalypse")
				{
					alltime = "ApocalypseHighscore";
					daily = "ApocalypseDailyHighscore";
				}
				else if (worldInfo.localFile.name == "Labyrinth")
				{
					alltime = "LabyrinthHighscore";
					daily = "LabyrinthDailyHighscore";
				}
				else
				{
					successful = false;
				}
			} 
			else 
			{
				successful = false;
			}
		} 
		else 
		{
			successful = false;
		}
		
		return successful;
	}

	public bool RegionClearedShouldContinue()
	{
		// In a portal world, clearing a region starts the return and answers false, so the caller
		// stops its normal continuation.
		if(portalSaveWorldState != null)
		{
			StartCoroutine(ReturnFromPortalSequence());
			return false;
		}
		
		return true;
	}

	[NonSerialized]
	public bool returningFromPortalWorld = false;
	
	IEnumerator ReturnFromPortalSequence()
	{
		// Keeps StartRound from replacing round stats while the master world reloads. It is
		// cleared only in the success callback.
		returningFromPortalWorld = true;
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1f, 2f, 1f);
		
		yield return new WaitForSeconds(1f);

		CleanupWorld();
		
		// A local override object, separate from the field. The success callback clears the field
		// and the saved portal state.
		GameEnvironmentOverride overrideParms = new GameEnvironmentOverride();
		// Resumes one region past where the portal was entered: entering at region 2 returns the
		// player at region 3.
		overrideParms.startStageIndex = portalSaveWorldState.region+1;
		
		inPortalWorld = false;
		mPlayer.hudObj.portalIndicatorObj.SetActive(false);
		
		EnterGameMode(
			portalSaveWorldState.worldInfo,
			overrideParms,
			delegate() 
			{
				portalSaveWorldState = null;
				this.overrideParms = null;
				
				returningFromPortalWorld = false;
				
				if (Debug.isDebugBuild)
					Debug.Log("Returned from portal complete");

			},
			delegate()
			{
				//Error - FATAL
				Debug.LogError("Couldn't return from portal world!!");
			}
			);
	}
	
	//For running a playable version of level editor world.
	public void GotoModeStart()
	{
		StartRound();
	}
	
	public void NotifyPlayerEditMode()
	{
		if (mCurrentState != CurrentGameState.GS_EditMode)
			StartEditMode();
	}
	
	public void EnterPortalWorld()
	{
		StartCoroutine(DoPortalWorldSequence());
	}
	
	IEnumerator DoPortalWorldSequence()
	{
		// Remembers the current region and master world; RegionClearedShouldContinue,
		// NotifyPlayerRestart and PortalWorldFailed rely on this being non-null.
		portalSaveWorldState = new SavedWorldState(){ 
			region = mPlayer.Stage(), 
			worldInfo = currentMasterWorldInfo
		};
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1f, 20f, 0f, "worldtransition") ;
		// Unparented before CleanupWorld, so destroying world objects cannot take the camera with
		// them.
		primaryCamera.transform.parent = null;
		yield return new WaitForSeconds(1f);

		overrideParms = new GameEnvironmentOverride();
		// The portal world starts at the same region index the player was in.
		overrideParms.startStageIndex = portalSaveWorldState.region;
		
		CleanupWorld();
		// Set after cleanup, so the next StartRound keeps the running stats and
		// currentMasterWorldInfo stays on the master world.
		inPortalWorld = true;

		if (Debug.isDebugBuild)
			Debug.Log ("Entering portal world");

		WorldInfo worldInfo = Platform.GetPortalLevelInfo();
		if (worldInfo != null)
		{
			if (Debug.isDebugBuild)
				Debug.Log ("Entering portal world: " + worldInfo.name);
			Instance().EnterGameMode(worldInfo, overrideParms, PortalWorldSucceeded, delegate() {
				PortalWorldFailed("Portal world launch failed.");
			});
		}
		else
		{
			PortalWorldFailed("No workshop portal world info available");
		}
	}
	
	public void PortalWorldSucceeded()
	{
		StartCoroutine(EnteredPortalWorld());
	}
	
	/// <summary>
	/// Loads mLocalPortalWorlds[0] at the saved region. It reads portalSaveWorldState, so it is
	/// valid only after DoPortalWorldSequence has set it.
	/// </summary>
	public void PortalWorldFailed(string failMessage)
	{
		Debug.Log("Couldn't load mod world: " + failMessage);
		
		overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region;
		
		WorldInfo fallbackWorld = mLocalPortalWorlds[0];
		EnterGameMode(fallbackWorld, overrideParms, delegate() {StartCoroutine(EnteredPortalWorld());},
		            delegate() { Debug.LogWarning("Couldn't load local portal world!");});
	}
	
	IEnumerator EnteredPortalWorld()
	{
		Debug.Log("Entered portal world.");
		// roundStats still belongs to the master world's round, because StartRound did not replace
		// it for the portal world.
		roundStats.enteredPortal = true;
		
		RaceTheSunHUD.Instance().CancelScreenFade("worldtransition") ;
		string worldName = worldDef.worldName != null ? worldDef.worldName : "Unnamed World";
		string author = worldDef.worldAuthor != null ? worldDef.worldAuthor : "Unknown Author";
		NGUIManager.Instance().UserWorldMsg_Activate (worldName, author);
		yield return new WaitForSeconds(3);
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0.25f, 0.25f, 0.5f);
		yield return new WaitForSeconds(0.25f);
		NGUIManager.Instance().UserWorldMsg_Deactivate();
		mPlayer.hudObj.portalIndicatorObj.SetActive(true);
}
	
	
	public bool ShouldShowEmailSubscriptionPopup()
	{
		
		//if user has dont-ask-to-enter-email set, return false;
		if (SaveGame.GetInt(emailDontAskKey, 0) == 1)
			return false;
		
		//If user has done X rounds, return true;
		if (!bAskedForEmailThisSession && mRoundsPlayedThisSession > 5)
			return true;
		
		return false;
	}
	
	public int GetDateSeed() {

		// Order of precedence: a nonnegative FixedSeed, then the server day code, then the local
		// day of year (1 February gives 32), which is then kept.
		if (FixedSeed >= 0)
			return FixedSeed;

		if(DateCode == -1)
			DateCode = DateTime.Now.DayOfYear;

		return (int)DateCode;
	}
	
	public static string GetSkuCode()
	{
		return "drmfree";
	}

	/// <summary>
	/// Posts the game id and a platform name ("mac", "pc" or "unknown") and compares the reply with
	/// VersionString as invariant-culture floats.
	/// </summary>
	public IEnumerator CheckForGameUpdate()  // return: IEnumerator
	{
		string url = "http://studio.example/Backend/GetGameVersion.php";
		
		WWWForm form = new WWWForm();
		form.AddField("game", "rts");
		
		string platform = "unknown";
		if (Application.platform == RuntimePlatform.OSXPlayer)
			platform = "mac";
		else if (Application.platform == RuntimePlatform.WindowsPlayer)
			platform = "pc";
		
		form.AddField("platform", platform);

		WWW www = new WWW(url, form);

		yield return www;
		
		float result;
		if (www.error == null &&
		    float.TryParse(www.text, NumberStyles.Float | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result))
		{

			// Float comparison: "1.455" is below "1.46", so 1.46 counts as newer.
			if (float.Parse(VersionString, CultureInfo.InvariantCulture) < result)
			{
				Debug.Log ("New version available ...");
				bNewVersionAvailable = true;
			}
			else
			{
				Debug.Log( "Error parsing version string: " + VersionString) ;	
			}
		}

		// Set whether or not the request or parse succeeded, so waiters always finish.
		bFinishedVersionCheck = true;
	}

	void SpawnMusicGenerator()
	{
		// object is called in Start, but it's already been created if we're 
		// arriving from the launch screen. So check just in case
		if(mMusicGeneratorPrefab && !mMusicGenerator)
		{
			GameObject musicGenObj = Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero,Quaternion.identity);
			mMusicGenerator = musicGenObj.GetComponent<MusicGenerator>();
			
			mMusicGenerator.Init();
			
			musicGenObj.transform.parent = persistentObjectRoot;
		}
		
	}
	
	public void ActivateLeaderboard(WorldInfo worldInfo)
	{
		StartCoroutine(NGUIManager.Instance().screen_Leaderboards.TryInitWithWorld(worldInfo));
	}
	
	public object GetGameVar(string varName)
	{
		// Returns null for an unknown name, or for a name whose stored value is null.
		object ret = null;
		gameVars.TryGetValue(varName, out ret);
		return ret;
	}
	
	public void SetGameVar(string varName, object value)
	{
		gameVars[varName] = value;
	}
	
	public bool ShouldSubmitHighscore() {
		return currentMasterWorldInfo != null && currentMasterWorldInfo.hasLeaderboards;
	}
	
	public bool IsBuiltInMode() {
		return currentMasterWorldInfo != null && currentMasterWorldInfo.IsBuiltInWorld();
	}
	
	public bool IsApocalypseMode() {
		return bPlayingApocalypseMode;
	}
	
	void SetupOculus()
	{
	}
	
	public void OnApplicationQuit()
	{
		Debug.Log("Quitting Race The Sun...");
		
		AlienFXInterface.Shutdown();
		Platform.Shutdown();
		
		// Outside the editor, the process is killed after the light effects and platform shut
		// down, so nothing runs past this point.
		if (!Application.isEditor)
		{
			System.Diagnostics.Process thisproc = System.Diagnostics.Process.GetCurrentProcess();
			thisproc.Kill();
		}
	}

	void InitPlatform()
	{
		// Parented to persistentObjectRoot. Init is sent by message after the component is added.
		GameObject PlatformObj = new GameObject("Platform");
		PlatformObj.transform.parent = persistentObjectRoot;

		Debug.Log("Creating DRMFree platform.");
		PlatformObj.AddComponent<DRMFreePlatform>();
		
		PlatformObj.SendMessage("Init");
	}
	
	#endregion
	
	private void CheckCheatCodeInput()
	{
		// Tracks progress through L, O, V, E. A key that does not match the next expected key
		// resets progress to 0 and does not count as a new start, so L, L, O, V, E does not finish
		// the sequence. On the fourth match, progress equals the array length, the cheat runs, and
		// progress resets.
		if (Input.anyKeyDown)
		{
			if (Input.GetKeyDown(levelUpCheat[levelupCheatProgress]))
			{
				levelupCheatProgress++;
			}
			else
				levelupCheatProgress = 0;

			
			if (levelupCheatProgress == levelUpCheat.Length)
			{
				LevelUpCheat();
				levelupCheatProgress = 0;
			}
		}
	}
	
	void LevelUpCheat()
	{
		bool performedCheat = false;
		
		// While playing, it finishes an objective; with the options screen open, it forces a level
		// up; otherwise it does nothing, and the sound plays only when one of them ran.
		if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
			{
			Debug.Log("finishing an objective!");
			mStatsLogic.ForceObjectiveFinish(mStats);
				performedCheat = true;
			}
			else if (NGUIManager.Instance().screen_Options.gameObject.activeInHierarchy)
			{
			Debug.Log("Force levelup!");
			mStatsLogic.ForceLevelUp(mStats);
				performedCheat = true;
			}
		
		if (performedCheat)
			mMusicGenerator.PlayOneShotFX(mPlayerPrefab.mTriLevelupSound, Camera.main.GetComponent<AudioSource>(), 1f);
	}

	public void InitParse()
	{
		//Let the parse object handle
		if (ParseInitializer != null && ParseInitializer.activeInHierarchy)
			return;
		
		useTestParseApp = Debug.isDebugBuild;
		
		//BUILD ONLY: 
		useTestParseApp = false;
		
		
		Debug.Log("Initializing Parse.... Debug settings: " + useTestParseApp);
		Parse.ParseInitializeBehaviour parseBehaviour = GameState.Instance().ParseInitializer.GetComponent<Parse.ParseInitializeBehaviour>();
		
		if (useTestParseApp)
		{
			parseBehaviour.applicationID = "YOUR_PARSE_APPLICATION_ID";
			parseBehaviour.dotnetKey = "YOUR_PARSE_DOTNET_KEY";
		}
		
		// Activating the initializer object performs the setup. Any exception is logged as a
		// warning rather than stopping the load sequence.
		try
		{
			parseBehaviour.gameObject.SetActive(true);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Parse initialization caused exception: " + e.Message);
		}
		
	}
	
	public void NotifyDLCUpdated()
	{
		NGUIManager.Instance().NotifyDLCUpdated();
	}
	
	private bool gotLeaderboardScores;

	[NonSerialized]
	public SpawnObjectScriptBase scriptComponent ;
	
	[NonSerialized]
	private ModWorldData portalWorldData;

	/// <summary>
	/// Non-null from the moment a portal is entered until the return completes or the launch screen
	/// is shown.
	/// </summary>
	[NonSerialized]
	private SavedWorldState portalSaveWorldState;

	[NonSerialized]
	public CurrentServerInfo serverInfo = null;

	[NonSerialized]
	public bool inPortalWorld;

	/// <summary>
	/// Static, and set only at the end of DoLoadSequence.
	/// </summary>
	public static bool loadSequenceDone;

	private int levelupCheatProgress;
	private KeyCode[] levelUpCheat = new KeyCode[] { KeyCode.L, KeyCode.O, KeyCode.V, KeyCode.E };

	private static bool useTestParseApp;
	private static bool initializedParse;

	/// <summary>
	/// Builds floating score markers for the current master world and always calls OnComplete, with
	/// an empty list when the world has no leaderboards. The personal all-time best comes from the
	/// save file. Friends' daily scores come from the platform when a friends list exists, and the
	/// local user's row there becomes their daily best. A daily best marker is added only when it
	/// is positive and differs from the all-time one.
	/// </summary>
	public IEnumerator GetInWorldPlayerHighscores(Action<List<FloatingScoreData>> OnComplete)
	{

		WorldInfo worldInfo = currentMasterWorldInfo;
		List<FloatingScoreData> scoreData = new List<FloatingScoreData>();
		
		if (!worldInfo.hasLeaderboards) 
		{
			OnComplete(scoreData);
			yield break;
		}
		
		string alltime = StringManager.GetString("menuLeaderboard_AllTime");
		string today = StringManager.GetString("menuLeaderboard_Today");
		string personalBest = StringManager.GetString("score_PersonalBest");
		
		string lvlName = worldInfo.localFile.name;
		long dailyScoreFromSaveFile = 0;
		long allTimeScoreFromSaveFile = 0;
		long dailyScore = 0;

		SaveGame.GetLocalScoresForLevel(lvlName, out dailyScoreFromSaveFile, out allTimeScoreFromSaveFile);

		if (allTimeScoreFromSaveFile > 0) 
		{
			FloatingScoreData fsd = new FloatingScoreData();
			fsd.displayText = personalBest + "(" + alltime + "): ";
			fsd.score = allTimeScoreFromSaveFile;
			fsd.isLocalUser = true;
			fsd.onPass = () => { 
				Instance().mPlayer.SetPlayerMessage("New all-time highscore!");
			};
			scoreData.Add(fsd);
		}
		
		bool getLeaderboardScores = Platform.HasFriendsList();
		// A local flag that the download callbacks set on success or failure. The loop below waits
		// on it a frame at a time.
		bool gotLeaderboardScores = false;
		if (getLeaderboardScores)
		{
			Platform.DownloadScores(worldInfo, LeaderboardType.Daily,  0, 25, LeaderboardFilter.Friends, delegate(List<Hashtable> scores)
			                        { 
					for (int i = 0; i < scores.Count; i++) 
					{			
						Hashtable row = scores[i];
						string username = (string)row["username"];
						long score = 0;
						// A score that fails to parse stays 0.
						long.TryParse((string)row["score"], NumberStyles.Number, CultureInfo.InvariantCulture, out score);
						
						//User score will be recorded from the file.
						if (username == Platform.GetUsername())
							{
								// The local user's own row is not added as a marker; it only
								// supplies the daily best used below.
								dailyScore = score;
							}
						else
							{
								FloatingScoreData floatScore = new FloatingScoreData() { 
									displayText = username + ": ",
									score = score,
									daily = true
								};
								scoreData.Add(floatScore);
							}
					}
					gotLeaderboardScores = true;
					}, 
			                        delegate(string failString) {
					Debug.LogError("Failed to download scores for in world display: " + failString);
					gotLeaderboardScores = true;
				});
			while (!gotLeaderboardScores) yield return null;
		}
		
		// Example: all-time 9,000 and today's 4,200 gives a second marker; a daily score of 0, or
		// one equal to 9,000, does not.
		if (allTimeScoreFromSaveFile != dailyScore && dailyScore > 0)
		{
			FloatingScoreData fsd = new FloatingScoreData();
			fsd.displayText = personalBest + "(" + today + "): ";
			fsd.score = dailyScore;
			fsd.isLocalUser = true;
			fsd.daily = true;
			fsd.onPass = () => { 
				Instance().mPlayer.SetPlayerMessage("New Daily highscore!");
			};
			scoreData.Add(fsd);
		}
		
		OnComplete(scoreData);
	}

}
