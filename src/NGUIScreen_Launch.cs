using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Text;

public class NGUIScreen_Launch : NGUIScreen_Base
#if !NGUI_NO_NEWS
, LatestNewsListener
#endif
{

    //
    // Startup stuff
    //
    public GameObject modeButtonPrefabObject;
    bool initialized;
    bool newsFetched;
    
    //
    // NGUI Stuff
    //
    public GameObject editorModeButton;
    public GameObject unityLogo;
    public NGUI_ListPopulator latestNewsList;
    public NGUI_ListPopulator modeList;
    public GameObject modeListContainerGrid;

    public GameObject splashScreen;
    public UILabel splashScreenLabel;
    public UILabel statusLabel;
    public UILabel fetchingNewsLabel;

    bool checkedVersion;

    public string[] newsClickURLs;
    public GameObject rightPanelMarker;
    public GameObject leftAnchor;
    public GameObject newsRootObj;

    public static bool showingLaunchScreen = true;

    public UITexture introtextureGUI;

    //
    // Monobehaviour implementations
    //

    float holdInputResetTime = 0.0F;

    void Update()
    {
        //
        //  Hold C to reset input bindings
        if(Input.GetKey(KeyCode.C) && NGUIManager.Instance().DialogIsActive() == false)
        {            
            holdInputResetTime += Time.deltaTime;

            if(holdInputResetTime > 3.0F )
            {
                RTSInput.ResetAllInputs(true);
                
                NGUIManager.Instance().Dialog("Notice.",
                                              "Input bindings have been reset. Bindings can be configured in Options screen.",
                                              DialogType.OK,
                                              null,
                                              null,
                                              null);
            }
            
        }
        else holdInputResetTime = 0.0F;    
    }

    void NotifyResolutionChange()
    {
    }

    //
    //  Called after loading is done
    //
    public void DoStartupInit()
    {
        gameObject.SetActive( true );
        StartCoroutine(DoSplashScreenSequence());
    }

    //
    //  On showing the menu from any state
    //
    public override void OnEnable()
    {
        UICamera.currentScheme = UICamera.ControlScheme.Controller;
        NotifyResolutionChange();

        UpdateStatusMessage();

        initialized = true;
        base.OnEnable();

    }

    private IEnumerator AnimateLoadingLabel()
    {
        StringBuilder builder = new StringBuilder(10);

        while (true)
        {
            builder.Length = 0;
            builder.Append("Loading");
            for (int loadingPeriods = 0; loadingPeriods < 5; loadingPeriods++)
            {
                builder.Append('.');
                splashScreenLabel.text = builder.ToString();
                yield return new WaitForSeconds(1.0F);
            }            
        }
    }

    private IEnumerator DoSplashScreenSequence()
    {
        unityLogo.SetActive(false);
		Debug.Log("Disabling input!");
        UICamera.disableInput = true;

        yield return null;
        splashScreen.SetActive(true);

        splashScreenLabel.text = "Tip: Game controllers are supported.\n Hold 'C' on main menu to reset all inputs.";
    }

    public void FadeOutSplashScreen()
    {
        UpdateStatusMessage();
        StopCoroutine("AnimateLoadingLabel");
        
        if(Debug.isDebugBuild) Debug.Log("Fading out splash screen..");
        UICamera.disableInput = false;
        NGUIManager.ActivateCodeEvent("SplashScreen_Fade");

        NGUIManager.Instance().DoAutoSelect();
    }

    public void OnSplashScreenDone()
    {
        Destroy(splashScreen);
        showingLaunchScreen = false;
    }

#if !NGUI_NO_NEWS
    //
    // Interface to latest news

    public void OnNewsRetrieved(List<NewsItem> newsItems)
    {
        fetchingNewsLabel.gameObject.SetActive(false);
        newsFetched = true;
        newsClickURLs = new string[newsItems.Count];
        List<System.Collections.Hashtable> data = new List<System.Collections.Hashtable>();
        for (int i = 0; i < newsItems.Count; i++)
        {
            System.Collections.Hashtable itemData = new System.Collections.Hashtable();
            itemData["headline"] = newsItems[i].title;
            itemData["text"] = newsItems[i].description;
            itemData["image"] = newsItems[i].imageURL;
            newsClickURLs[i] = newsItems[i].clickURL;

            data.Add(itemData);
        }

        latestNewsList.SetListData(data);
    }
    
    public void OnNewsLoadedImage(int newsItemIndex, Texture2D image)
    {
    }

    public void OnNewsFailed(string errorCode)
    {
        fetchingNewsLabel.gameObject.SetActive(true);
        fetchingNewsLabel.text = "Couldn't Load News.";
    }

    public void OnNewsItemClicked(GameObject obj)
    {
        int newsNumber = int.Parse(obj.name);
        if (newsClickURLs != null && newsClickURLs.Length > newsNumber && newsClickURLs[newsNumber] != null)
        {
            RaceTheSunHUD.DoOpenURL(newsClickURLs[newsNumber]);
            Analytics.TrackPageView("LatestNewsItem/" + newsClickURLs[newsNumber]);
        }
    }
#endif

    void PopulateNewsList()
    {
        GameState game = Game();
        List<System.Collections.Hashtable> data = new List<System.Collections.Hashtable>();

#if !NGUI_NO_NEWS
        string newsId = "rts";
        string skuCode = GameState.GetSkuCode();

        if (game)
        {
            fetchingNewsLabel.gameObject.SetActive(true);
            fetchingNewsLabel.text = "Loading News...";

            NewsFetcher.Get("http://news.example/LatestNews/News.php", newsId, skuCode, 10.0f, this);
            NewsFetcher.Instance().gameObject.transform.parent = GameState.Instance().persistentObjectRoot;
        }
        else
        {
            System.Collections.Hashtable itemData = new System.Collections.Hashtable();
            itemData["headline"] = "BIG NEWS ITEM!";
            itemData["text"] = "Hey, here's some really big news! Did you guys know Race The Sun is coming in August?!";
            itemData["image"] = "http://img715.imageshack.us/img715/556/racethesunscreenshot.png";
            data.Add(itemData);
            latestNewsList.SetListData(data);
        }
#endif
    }

	public void OnServerDateUpdated()
	{
		UpdateStatusMessage();
	}

    private void AddButtonData( List<System.Collections.Hashtable> allData, string buttonKey, UIEventListener.VoidDelegate callback)
    {
        System.Collections.Hashtable data = new System.Collections.Hashtable();
        data["buttonName"] = StringManager.GetString(buttonKey, true);
        data["OnClick"]    = callback;
        allData.Add(data);
    }

    public void UpdateMenuButtons()
    {
        bool hasEditor = true;

		if( RaceTheSunHUD.IsDemo() || UnityEngine.Application.isWebPlayer ) {
			hasEditor = false;
		}

        bool showQuit = true;
        List<System.Collections.Hashtable> allData = new List<Hashtable>(8);
        AddButtonData(allData, "menu_play", OnClickedPlayButton);
        AddButtonData(allData, "menu_ship", OnClickedPlayerShipButton);
		if( hasEditor ) {
			AddButtonData(allData, "menu_editor", OnClickedEditorButton);
        }

        AddButtonData(allData, "menuPlay_browseUserWorlds", OnClickedUserWorldsButton);
        AddButtonData(allData, "menu_options", OnClickedOptionsButton);
        if(showQuit)
        {
            AddButtonData(allData, "menu_exit", OnClickedQuitButton);
        }
        modeList.SetListData(allData);
    }

    void OnClickGameCenterButton( GameObject obj )
    {
    }

    public override GameObject GetDefaultSelectedButton()
    {
        if( modeListContainerGrid.transform.childCount  > 0 )
        {
            return modeListContainerGrid.transform.GetChild(0).gameObject;
        }

        Debug.Log("NGUIScreen_Launch.GetDefaultSelectedButtion returning null!");
        return null;
    }

    //
    // Mode Selection
    //
    private void OnClickedPlayerShipButton( GameObject sourceObj)
    {
        NGUIManager.Instance().screen_Player.EnableScreen();
    }

    void ModWorldLaunched()
    {
        NGUIManager.Instance().DialogClose();
    }

    void ModWorldDownloadFailed( string failReason )
    {
        NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Failed", true), failReason, DialogType.OK, null, null, null );
    }

    private void OnClickedPlayButton( GameObject sourceObj )
    { 
        NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.BuiltIn);
	}

    private void OnClickedEditorButton( GameObject sourceObj )
    {
        NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.LevelEditor);
    }

    private void OnClickedUserWorldsButton( GameObject sourceObj )
    {
        NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.UserWorlds);
    }

    private void OnClick_VisitWorkshop( GameObject obj )
    {
    }

    private void OnClickedOptionsButton(GameObject sourceObj)
    {
        NGUIManager.Instance().screen_Options.EnableScreen();
    }

    private void OnClickedQuitButton( GameObject sourceObj)
    {
        StartCoroutine(DoQuitSequence());
    }

    private IEnumerator DoQuitSequence()
    {
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }

    public void NotifyLoginChange()
    {
        UpdateStatusMessage();
    }

    // This is a Static method cuz its called alot.
    public static void UpdateStatusMessage(float delay = 0)
    {
        NGUIScreen_Launch screen = NGUIManager.Instance().screen_Launch;
        GameState.Instance().StartCoroutine(screen.UpdateStatusMsgDelayed(delay));
    }

    private IEnumerator UpdateStatusMsgDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        string loggedInState = string.Empty;
        if (GameState.Instance() != null && Platform.IsInitialized())
        {
            loggedInState = Platform.GetStatusMessage();

            // If there was no legit status message, don't give us the separator
            if (loggedInState.Length > 0)
            {
                loggedInState += ". ";
            }
        }
        else
        {
            Debug.LogWarning("UpdateStatusMsgDelayed called while platform not initialized.");
        }

        string version = GameState.VersionString;
        string versionSuffix = string.Empty;

        statusLabel.text = loggedInState + " Version:" + version + versionSuffix;
    }

    public void LoginFinished()
    {
        UpdateMenuButtons();

        StartCoroutine(PostLoginDialogs());
    }

    private IEnumerator PostLoginDialogs()
    {
        bool newsDisabled = false;
        bool? signedIn = Platform.IsSignedIn();
        bool signInPass = signedIn == true;
        if( newsFetched == false &&
            Platform.SupportsLatestNews() == true &&
            signInPass &&
            newsDisabled == false )
        {
            PopulateNewsList();
        }
        else
        {
            Debug.Log("No latest news");
            newsRootObj.SetActive(false);
        }

        Debug.Log("Checking for new version...");
        yield return StartCoroutine(CheckForNewVersion());

        Debug.Log("Finished version check. Checking save file version...");
        yield return StartCoroutine(CheckFileSaveReset());
    }

    private IEnumerator CheckFileSaveReset()
    {
        if (SaveGame.saveVersionWasReset)
        {
            NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_SaveFileReset", true), StringManager.GetString("promptMsg_SaveFileReset", true), DialogType.OK, null, null, null);

            while (NGUIManager.Instance().DialogIsActive()) { yield return null; }
        }

        yield break;
    }

    private IEnumerator CheckForNewVersion()
    {
        GameState game = Game();

        // Already done update checking
        if(game == null || checkedVersion == true )
        {
            yield break;
        }

        NGUIManager.Instance().Dialog(
            StringManager.GetString("promptHdr_CheckUpdate", true),
            StringManager.GetString("promptMsg_Wait", true),
            DialogType.NO_BUTTONS,
            null,
            null,
            null);

        game.StartCoroutine(game.CheckForGameUpdate());

        while (game.bFinishedVersionCheck == false)
        {
            yield return null;
        }

        checkedVersion = true;

        NGUIManager.Instance().DialogClose();

        if (game.bNewVersionAvailable)
        {
            NGUIManager.Instance().Dialog(
                StringManager.GetString("promptHdr_Update", true), 
                StringManager.GetString("promptMsg_Update", true), 
                DialogType.OK_CANCEL, 
                () => 
                {
                    RaceTheSunHUD.DoOpenURL("http://store.example/my-account");
                },
                null,
                null
             );            
        }

        while(NGUIManager.DrawingDialog())
        {
            yield return null;
        }
    }
}
