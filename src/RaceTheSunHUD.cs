/*
 * Maps the screen into a fixed-height GUI space and handles menu, pause, fade and debug input each
 * frame. NotifyResolutionChange derives guiScaleFactor and the safe regions from the camera
 * viewport; Update re-runs it on any size change and then converts the mouse into that space.
 * Screen fades are colour overrides queued on GameState's sun pivot. Init must run during play
 * once GameState and its primary camera exist, because Update and the layout read them. Floating
 * text is aged in Update and drawn by DrawFloatingText, which needs a GUI pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Net.NetworkInformation;
using System;
using System.IO;

[ExecuteInEditMode]
[System.Serializable]
public class RaceTheSunHUD : MonoBehaviour {

    // ------------ Window Ids -----------
    private const int WINDOW_ID_DEFAULT = 0;
    private const int WINDOW_ID_EMAILPOPUP = 1;	
    private const int WINDOW_ID_FULLVERSION_POPUP = 2;	
    private const int WINDOW_ID_HELP = 3;	
    private const int WINDOW_ID_MODALDIALOG = 4;
    private const int WINDOW_ID_OPTIONSPANEL = 5;
    private const int WINDOW_ID_HIGHTLIGHTOVERLAY = 6;
    private const int WINDOW_ID_LAUNCHSCREEN = 7;
    private const int WINDOW_ID_BRASSMONKEYINFO = 8;

    // ------------ Control id strings -----------

    // Launch screen
    private const string ID_LaunchScreenPlayModePrefix = "Launch_ModeIndex_";
    private const string ID_LaunchScreenExitGame = "Launch_Exit";
    private const string ID_LaunchScreenFullScreen = "Launch_FullScreen";
    private const string ID_LaunchScreenOptions = "Launch_Options";
    private const string ID_LaunchScreenNewsItemPrefix = "Launch_LatestNews_";
    private const string ID_LaunchScreenFullVersion = "ID_LaunchScreenFullVersion";
    private const string ID_LaunchScreenEditor = "ID_LaunchScreenFullVersion";
    
    // Main menu
    private const string ID_MainMenu_Play = "Play";
    private const string ID_MainMenu_Help = "MainMenu_Help";
    private const string ID_MainMenu_Options = "MainMenu_Options";
    private const string ID_MainMenu_FullScreen = "MainMenu_Options";
    private const string ID_MainMenu_News = "MainMenu_News";
    private const string ID_MainMenu_Exit = "MainMenu_Exit";
    private const string ID_StatsToggle = "Menu_MoreStats";

    // Death menu
    private const string ID_DeathMenu_Play = "DeathMenu_PlayAgain";
    private const string ID_DeathMenuMoreStats = "DeathMenu_MoreStats";
    private const string ID_DeathMenu_BackToMain = "DeathMenu_BackToMain";
 
    // Modal dialog
    private const string ID_EmailYes = "Dialog_EmailYes";	
    private const string ID_EmailLater = "Dialog_EmailLater";
    private const string ID_EmailNever = "Dialog_EmailNever";
    private const string ID_DialogYes = "Dialog_Yes";
    private const string ID_DialogNo = "Dialog_No";
    private const string ID_DialogSpecialYes = "Dialog_Special_Yes";
    private const string ID_DialogSpecialNo = "Dialog_Special_No";

    // Options Panel
    private const string ID_Options_Done = "Options_Done";
    private const string ID_Options_Logout = "Options_Logout";
    private const string ID_Options_FXVol = "Options_FXVolume";
    private const string ID_Options_MusicVol = "Options_MusicVol";

    // Help
    private const string ID_Help_Done = "Help";

    // Pause menu
    private const string ID_Pause_Resume = "Pause_Resume";
    private const string ID_Pause_Options = "Pause_Options";
    private const string ID_Pause_Main = "Pause_Main";
    private const string ID_Pause_FullScreen = "Pause_FullScreen";
        
    // Game HUD
    private const string ID_AbilitySlotPrefix = "Ability_Slot_";
    private const string ID_ActiveAbility = "ActiveAbility";

    // Level-up
    private const string ID_LevelupOK = "LevelUp_Next";

    // Highlight Overlay
    private const string ID_HighlightOK = "Highlight_OK";

    private const string ID_AutoPlay = "AutoToPlay";

    public GUISkin mWorldEditorGuiSkin;

    public const float menuInputDebounceTime = 0.3f;

	private bool modifyingCameraAngle = false;
	
	public ButtonCollection mButtonDefs;
	
	// Note: Only one button may have focus at a time
	private ButtonInfo mCurrentFocusedButton;
	

	
	public Texture2D mFadeWhite;
	public Color mFadeColor;
	private bool mFadeTexturesSetup = false;
	public ScreenFadeManager fadeManager;

	/// <summary>
	/// Mouse position in scaled GUI units, relative to safeRegionRect's origin, with y measured
	/// downward from the region's top; rebuilt every Update.
	/// </summary>
	[System.NonSerialized]
	public Vector3 mousePosGUI = Vector3.zero;
	private Vector3 mousePosGUIDelta = Vector3.zero;
	/// <summary>
	/// Exponential moving average of the per-frame mouse delta; it drives the debug camera rotation
	/// in Update.
	/// </summary>
	private Vector3 mousePosGUIDeltaSmoothed = Vector3.zero;

	private Player mPlayer;
	private GameState mGameState;
	
	private Rect mSafeRegion;
	
	/// <summary>
	/// True only on frames where MenuAction is held; Update clears it before re-reading the input.
	/// </summary>
	public bool bPendingActionPress;
	
	private PlayerLevelDefinition postGameLevelupInfo;

    private Vector2 MainMenuOffset;
    private float ObjectiveXOffset;
    private float AbilitiesXOffset;

	private bool bPaused = false;
	
	private bool showingShareDialog = false;
	private bool dialogResponse;
	
	private string dialogMessage;
	private string dialogTitle;
	private bool showingModalDialog = false;
    private bool dialogIsSingleButton = false;
    private bool dialogRequiresMouseConfirm = false;

	
	/// <summary>
	/// Last size handled by NotifyResolutionChange; Update compares it against Screen to spot
	/// resizes, so the initial 0 forces a relayout on the first frame.
	/// </summary>
	private int mLastScreenWidth = 0;
	private int mLastScreenHeight = 0;
	/// <summary>
	/// Previous frame's fullscreen flag, kept so Update can detect a fullscreen-to-windowed switch.
	/// </summary>
	private bool mLastFullscreenSetting;
	
	private bool showedVersionInfo = false;
	private bool showedIntroDialogs = false;

    private Vector2 highlightPos;
    private float highlightSizePct;
    private string highlightTitle;
    private bool showHighlightButton;

    public Texture2D cursor;

    /// <summary>
    /// Real-time timestamp; pause and back input are ignored until Time.realtimeSinceStartup passes
    /// it.
    /// </summary>
    private float stateDebounce = 0f;

     private float menuDirDebounce = 0f;

    /// <summary>
    /// Screen pixels per GUI unit: the camera viewport's height is laid out as 800 GUI units.
    /// </summary>
    [System.NonSerialized]
    public float guiScaleFactor;
    private float guiW, guiH;

    private bool guiEnabled = true;
    public Rect safeRegionRect;
	
	private string mGuiTooltip;

    private int masterWindowLayer;
    private int drawingWindowLayer;
	
	// Focus index of control or button in the us screen
    // Note: this isn't tied to the focused button
	private uint MainMenuFocusIndex;
    
    /// <summary>
    /// Mirror of the name last passed to FocusControl; KeyboardSelected compares against this
    /// value.
    /// </summary>
    private string sFocusedControlName;

    /// <summary>
    /// Whether the standard UI dialog was already open when focus was lost, so regaining focus does
    /// not close a dialog the player opened.
    /// </summary>
    private bool dialogAlreadyActive = false;

    public Rect pauseButtonRect = new Rect(1135, 10, 100, 70);

    private static RaceTheSunHUD m_Singleton;



    private void SetFocusedButton(string buttonID)
    {
        if (buttonID == null)
        {
            mCurrentFocusedButton = null;
        }
        else
        {
            mCurrentFocusedButton = mButtonDefs.FindButton(buttonID); ;
        }
    }


    /// <summary>
    /// Picks a default focus in priority order: modal dialog, game over, launch screen (button
    /// "Launch_ModeIndex_0"), pause. With none of these, passing null clears focus.
    /// </summary>
    private void AutoSetFocusedButton()
    {
        string buttonName = null;
        if (showingModalDialog)
        {
            buttonName = ID_DialogYes;
        }
        else if (mGameState.mCurrentState == CurrentGameState.GS_GameOver)
        {
            buttonName = ID_DeathMenu_Play;
        }
        else if (mGameState.mCurrentState == CurrentGameState.GS_LaunchScreen)
        {
            buttonName = ID_LaunchScreenPlayModePrefix + 0;
        }
        else if (bPaused)
        {
            buttonName = ID_Pause_Resume;
        }

        SetFocusedButton(buttonName);
    }



    /// <summary>
    /// Lazily finds the object tagged "TheHUD"; if none exists it returns null, and the next call
    /// searches again.
    /// </summary>
    public static RaceTheSunHUD Instance()
    {
        if (m_Singleton == null)
        {
            GameObject go = GameObject.FindGameObjectWithTag("TheHUD");
            if (go)
            {
                m_Singleton = go.GetComponent<RaceTheSunHUD>();
            }
        }
        return m_Singleton;
    }
    
	public void SetPlayer(Player p)
	{
        mPlayer = p;
	}

    /// <summary>
    /// Under ExecuteInEditMode this can run outside play mode, so it returns early there. It needs
    /// GameState and its primary camera, and it creates the fade manager object under the
    /// persistent root in a disabled state.
    /// </summary>
    public void Init()
    {
        if (!Application.isPlaying)
        {
            return;
        }
		
		mGameState = GameState.Instance();

        NotifyResolutionChange();

        SetFocusedButton(null);

        GameObject go = new GameObject("FadeManager");
        go.transform.parent = GameState.Instance().persistentObjectRoot;
        fadeManager = go.AddComponent<ScreenFadeManager>();
        go.SetActive(false);
    }
	
	/// <summary>
	/// Records the name as well, so GetNameOfFocusedControl can report it outside a GUI event.
	/// </summary>
	public void FocusControl(string sControlname)
	{
		GUI.FocusControl(sControlname);
	    sFocusedControlName = sControlname;
	}
	
	public string GetNameOfFocusedControl()
	{
	    return sFocusedControlName;
	}
	
	/// <summary>
	/// Stores the setting first, so Update's fullscreen-exit check compares against it. Going
	/// fullscreen uses the desktop resolution; runInBackground is switched off either way before
	/// the relayout.
	/// </summary>
	public void SetFullscreen(bool fullscreen)
	{
		mLastFullscreenSetting = fullscreen;
		
		Screen.fullScreen = fullscreen;
		if (fullscreen)
		{
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
			
			Analytics.TrackPageView("GoFullscreen");
		}

        Application.runInBackground = false;
		
		NotifyResolutionChange();
	}

    /// <summary>
    /// Detect resoultion change and adjust the hud layout.
    /// </summary>

    public void NotifyResolutionChange()
    {
        // Worked example: at 1920x1080 with camera rect height 1, guiScaleFactor = 1080/800 =
        // 1.35, giving about 1422.2 by 800 GUI units. With rect height 0.9, the factor is 972/800
        // = 1.215, so guiH is about 888.9.
        Camera cam = GameState.Instance().primaryCamera.GetComponent<Camera>();
        
        guiW = Screen.width;
        guiH = Screen.height;
        mLastScreenWidth = (int) guiW;
        mLastScreenHeight = (int) guiH;
		
		
		
        guiScaleFactor = (guiH * cam.rect.height) / 800f;
        
        guiW /= guiScaleFactor;
        guiH /= guiScaleFactor;
		
		// The camera viewport expressed in GUI units; width and height each gain one unit.
		safeRegionRect = new Rect(cam.rect.x * guiW, cam.rect.y * guiH, cam.rect.width * guiW + 1, cam.rect.height * guiH + 1);

        // Local safe region
        float safeRegionScreenPct = Camera.main.rect.height;
        // mSafeRegion is in raw pixels, spans the full width and is centred vertically. At 1080
        // pixels tall with Camera.main rect height 0.9, it is 972 high at y = 54. This part reads
        // Camera.main, whereas the scale reads primaryCamera.
        float newW = Screen.width;
        float newH = Screen.height * safeRegionScreenPct;
        float centerX = (Screen.width - newW) / 2;
        float centerY = (Screen.height - newH) / 2;
        mSafeRegion.x = centerX;
        mSafeRegion.width = newW;
        mSafeRegion.y = centerY;
        mSafeRegion.height = newH;
	}
	
	private void SetupFadeTextures()
	{
	}
	
	/// <summary>
	/// Colour channels become 0–255 integers by truncation, so 0.5 gives 127. The tag is what
	/// CancelScreenFade matches on.
	/// </summary>
	public void DoScreenFade(Color targetColor, float blendInTime, float duration, float blendOutTime, string tag = null)
	{
        LightOverride lo = new LightOverride();
        lo.mScreenColor = new ColorSerialized((int)(targetColor.r * 255f), (int)(targetColor.g * 255f), (int)(targetColor.b * 255f), (int)(targetColor.a * 255f));
        lo.mOverrideScreenColor = true;
        lo.mDuration = duration;
        lo.mBlendInTime = blendInTime;
        lo.mBlendOutTime = blendOutTime;
        lo.mBlendWeight = 1.0f;
        lo.mTag = tag;

        SunPivot sp = GameState.Instance().sunPivot;
        sp.AddColorOverride(lo);

        // HACK: notify it to update now, since our root pivot is disabled, so the first frame wouldn't get the color override.
        // It wouldn't hurt to let it update the next frame, but when we do we screen-flash on startup. (Happens when we adjust start pos, for example)
        sp.UpdateColorOverrides(0.01f);
	}

    public void CancelScreenFade(string tag)
    {
        SunPivot sp = GameState.Instance().sunPivot;
        sp.RemoveColorOverride(tag);
    }
	
		
	/// <summary>
	/// Only screens narrower than 16:10 are letterboxed. At 4:3, 1.333/1.6 ≈ 0.833, so the viewport
	/// is 0.833 high at y ≈ 0.083; wider screens keep their rect.
	/// </summary>
	private void SetupLetterbox(Camera camera)
	{
		float desiredRatio = 1.6f;
		
		float actualRatio = (float) Screen.width / (float) Screen.height;
		
		float realRatio = actualRatio / desiredRatio;
		
		if( realRatio < 1 )
		{
			Rect r = camera.rect;
			r.width = 1;
			r.height = realRatio;
			r.x = 0;
			r.y = (1 - realRatio) / 2;
			camera.rect = r;
		}
	}
	
	/// <summary>
	/// Coroutine that ends at the first frame end where showingModalDialog is false.
	/// </summary>
	private IEnumerator WaitForDialogClose()
	{
	    while( showingModalDialog)
	    {
	        yield return new WaitForEndOfFrame();
	    }
	}
		
	/// <summary>
	/// Each state change stamps the debounce, so the frame that switches state does not also handle
	/// a pause or back press. The launch screen and edit mode relayout, while playing and edit mode
	/// clear button focus.
	/// </summary>
	public void SetState(CurrentGameState state)
	{
        stateDebounce = Time.realtimeSinceStartup;

        if( state == CurrentGameState.GS_LaunchScreen )
        {
            NotifyResolutionChange();
        }
	
		if( state == CurrentGameState.GS_Playing )
		{
            SetFocusedButton(null);
		}
		
		
		
		if( state == CurrentGameState.GS_EditMode )
		{
            NotifyResolutionChange();
		    SetFocusedButton(null);
            
			
		}
		
	}

    public static void UpdateBrassMonkeyLogoVisibility()
    {
        GameState g = GameState.Instance();
        if (!g)
        {
            return;
        }
        bool show = (g.mCurrentState == CurrentGameState.GS_LaunchScreen);

        if( NGUIManager.DrawingDialog() )
        {
            show = false;
        }

        NGUIManager ngui = NGUIManager.Instance();

        show = (NGUIManager.TopMostScreen() == ngui.screen_Launch);
    }



    /// <summary>
    /// White override with no blend-in that holds for 0.5 s and fades out over 1 s.
    /// </summary>
    public void DoIntroFade()
    {
        // Do the intro fade-in to switch from the splash screen to the normal view of the race
        DoScreenFade(Color.white, 0f, 0.5f, 1f);
    }
	
	/// <summary>
	/// Sets the share flag, then yields every frame until other code clears it.
	/// </summary>
	private IEnumerator DoRelaySequence()
	{
		showingShareDialog = true;
		while (showingShareDialog)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Smoothsteps ObjectiveXOffset from its current value to endVal over time seconds of scaled
	/// time. With time 0.5, pct is 0.5 after 0.25 s; the final step has pct exactly 1. When time is
	/// 0 the loop never runs, and while deltaTime is 0 it makes no progress.
	/// </summary>
	private IEnumerator LerpObjectiveOffset(float endVal, float time)
	{
		float startX = ObjectiveXOffset;
        float timeLeft = time;
        while (timeLeft > 0)
        {
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float pct = (time - timeLeft) / time;
            ObjectiveXOffset = Mathf.SmoothStep(startX, endVal, pct);
            yield return new WaitForEndOfFrame();
        }
	}
	
	/// <summary>
	/// Same curve and timing as LerpObjectiveOffset, applied to AbilitiesXOffset.
	/// </summary>
	private IEnumerator LerpAbilitiesOffset(float endVal, float time)
	{
		float startX = AbilitiesXOffset;
        float timeLeft = time;
        while (timeLeft > 0)
        {
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float pct = (time - timeLeft) / time;
            AbilitiesXOffset = Mathf.SmoothStep(startX, endVal, pct);
            yield return new WaitForEndOfFrame();
        }
	}
	
	public void NotifyPlayerWantsRestart()
	{
		GameState.Instance().NotifyPlayerRestart();
	}
	
	/// <summary>
	/// True only when this control was focused through FocusControl and MenuAction is held this
	/// frame.
	/// </summary>
	private bool KeyboardSelected(string controlName)
	{
        bool actionPressed = bPendingActionPress;
        bool focused = GetNameOfFocusedControl() == controlName;
        return focused && actionPressed;
	}


    public static string ExtractDomainNameFromURL(string Url)
    {
        // special case for "file://" domain and such things that get encoded in the absolute url
        if (Url.Contains("://"))
        {
            Url = Url.Split(new string[] { "://" }, 2, StringSplitOptions.None)[1];
        }

        //Getting Domain name from URL except folders path and variables.
        Url = Url.Split('/')[0];

        int index = Url.LastIndexOf('.');
        if (index != -1) Url = Url.Substring(0, index);

        return Url;
    }

    /// <summary>
    /// In the web player, URLs on one fixed domain get a source parameter naming the hosting page:
    /// "…/page" becomes "…/page?source=a.b", and "…/page?q=1" becomes "…/page?q=1&amp;source=a.b".
    /// </summary>
    public static void DoOpenURL(string URL)
    {
        string URLToOpen = URL;

        Debug.Log("initial URL: " + URLToOpen);

        // If absoluteURL is not null, we are in web player and should add the "source" field
        if (Application.isWebPlayer && Application.absoluteURL != null)
        {
            if (URL.Contains("gamestudio.example"))
            {
                string separator = "?";
                if (URL.Contains("?"))
                {
                    separator = "&";
                }

                URLToOpen += separator + "source=" + ExtractDomainNameFromURL(Application.absoluteURL);
            }

        }

        Application.OpenURL(URLToOpen);
    }
	
	/// <summary>
	/// In the editor nothing here runs, including pausing. While playing, losing focus pauses but
	/// regaining it does not resume; in other states the pause simply follows focus.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
        // Don't deactivate the in-game dialogs if we're in the editor
        if ( Application.isEditor )
        {
            return ;
        }

        if (focus)
        {
            if (!dialogAlreadyActive)
            {
                NGUIManager.DeactivateStandardUIDialog();
            }
        }
        else
        {
            if (NGUIManager.IsStandardDialogActive)
            {
                dialogAlreadyActive = true;
            }
            else
            {
                dialogAlreadyActive = false;

                // Do not activate on editor to avoid conflict with PC keys
                if (!Application.isEditor)
                {
                    NGUIManager.ActivateStandardUIDialog();
                }
            }

        }

        if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            // Always pause if focus is lost when we are playing.
            if (!focus)
            {
                GameState.Instance().SetPaused(true);
            }
        }
        else
        {
            GameState.Instance().SetPaused(!focus);
        }
	}

	private enum EmailSignupState
	{
		WaitingForUserAction,
		WaitingForServer,
		Success,
		Fail
	}
	
	/// <summary>
	/// The resize check comes first so the mouse mapping below uses the current scale and safe
	/// region.
	/// </summary>
	void Update()
	{
        if ( (Screen.width != mLastScreenWidth) || (Screen.height != mLastScreenHeight) )
        {
            NotifyResolutionChange();
        }
		
		Vector3 mousePosGUIOld = mousePosGUI;
		
		mousePosGUI = Input.mousePosition;
		mousePosGUI.x /= guiScaleFactor;
		
		// Example: scale 1.35, mouse at (675, 540), safe rect at origin and 801 high gives (500,
		// 400), then y = 801 − 400 = 401, since Input.mousePosition counts up from the bottom.
		mousePosGUI.y /= guiScaleFactor;
		mousePosGUI.x -= safeRegionRect.x;
		mousePosGUI.y -= safeRegionRect.y;
		
		mousePosGUI.y = safeRegionRect.height - mousePosGUI.y;
		
		mousePosGUIDelta = mousePosGUI - mousePosGUIOld;
		// At 60 fps lerpTime is 0.05, so each frame's delta contributes 5% of the smoothed value;
		// when deltaTime is 0, as with a zero time scale, 0.01 is used.
		float lerpTime = Time.deltaTime * 3.0f;
		if (lerpTime == 0)
		{
            // Important to always have movement
			lerpTime = 0.01f;
		}
		mousePosGUIDeltaSmoothed = mousePosGUIDelta * lerpTime + mousePosGUIDeltaSmoothed * (1f - lerpTime);
		
		// Only an unpaused run in the Playing state that goes from fullscreen to windowed triggers
		// the pause and the 0.1 s debounce.
		bool newFullscreen = Screen.fullScreen;
		if (!bPaused)
		{
			// Detect user pressing the maximize button on the Mac
			if ( (newFullscreen == false) && 
				(mLastFullscreenSetting == true) && 
				(mGameState.mCurrentState == CurrentGameState.GS_Playing) )
			{
				mLastFullscreenSetting = false;
				
				Debug.Log("Pausing due to fullscreen exit");
				
				NGUIManager.Instance().gameHUD.OnClickPause(null);

                // HACK: mobile gamepad buttons were bouncing focus
                stateDebounce = Time.realtimeSinceStartup + 0.1f;
            }
		}
		// The baseline updates every frame, so each exit from fullscreen is acted on once.
		mLastFullscreenSetting = newFullscreen;
		
		bPendingActionPress = false;
		
		if (cInput.GetButton("MenuAction"))
		{
			bPendingActionPress = true;
		}

        UpdateFloatingText();
		
		// Check to see if Pause button pressed
            bool pressedPause = (cInput.GetButtonDown("Pause") || 
                                 Input.GetKeyDown(KeyCode.Escape) );

        // Escape counts as both pause and back in the same frame, so while paused it toggles only
        // once.
        bool pressedBack = (cInput.GetButtonUp("MenuBack") ||
                            Input.GetKeyDown(KeyCode.Escape) );

         // Pause toggling happens only in the Playing state; if a dialog is open, the press closes
         // that dialog instead.
         if( Time.realtimeSinceStartup > stateDebounce)
         {
             if ( pressedPause || ( bPaused && pressedBack ) )
             {
                 
                if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
                {
                    // If a dialog is open, close it instead of toggling the pause.
                    if (NGUIManager.Instance().DialogIsActive())
                    {
                        NGUIManager.Instance().DialogClose();
                    }
                    else
                    {
                        GameState.Instance().TogglePause();
                    }

                }
            }
         }

         if (cInput.GetButtonDown("Screenshot"))
         {
             TakeScreenshot();
         }

         // With useRadarHud false, the camera-tuning keys below work in debug builds only.
         bool useRadarHud = false;

        if (Debug.isDebugBuild || useRadarHud)
        {
            if( Input.GetKeyDown(KeyCode.KeypadPeriod) )
            {
                // Toggling resets the smoothed delta so the camera does not jump from stale
                // motion.
                modifyingCameraAngle = !modifyingCameraAngle;
                mousePosGUIDeltaSmoothed = Vector3.zero;
                
           }

            if( modifyingCameraAngle )
            {
				Vector3 deltaSmoothed = mousePosGUIDeltaSmoothed;
				GameObject camPivotObj = GameObject.Find("PlayerCameraPivot");
				if (camPivotObj)
				{
					// Rotates the pivot about world axes by half the smoothed GUI-unit delta, in
					// degrees: vertical motion pitches and horizontal motion yaws.
					camPivotObj.transform.Rotate(Vector3.right, deltaSmoothed.y * 0.5f, Space.World);
					camPivotObj.transform.Rotate(Vector3.up, deltaSmoothed.x * 0.5f, Space.World);
				}
				
				float zoom = cInput.GetAxis("MouseZoom");
				GameObject camRootObj = GameObject.Find("PlayerCameraRoot");
				if( camRootObj && camPivotObj )
				{
					Vector3 pivotToRootDelta = camRootObj.transform.position - camPivotObj.transform.position;
					// Moves the root along the pivot-to-root line; a positive zoom axis moves it
					// toward the pivot.
					Vector3 zoomAmount = pivotToRootDelta.normalized * -1f * zoom;
					Vector3 zoomPos = camRootObj.transform.position + zoomAmount;
					camRootObj.transform.position = zoomPos;
				}
            }
        }

        
    }

    /// <summary>
    /// Holding Shift captures at twice the resolution; files go to a folder under Documents, named
    /// by timestamp to the second.
    /// </summary>
    private void TakeScreenshot()
    {
        int screenshotMultiplier = 1;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            screenshotMultiplier = 2;
            Debug.Log("Doubling screenshot resolution...");
        }

        string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RaceTheSun_Screenshots");
        if (!System.IO.Directory.Exists(dir))
        {
            Debug.Log("Creating screenshots directory: " + dir);
            System.IO.Directory.CreateDirectory(dir);
        }

        string filename = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";
        string path = System.IO.Path.Combine(dir, filename);
        Application.CaptureScreenshot(path, screenshotMultiplier);
    }

    /// <summary>
    /// Entry for a short-lived label; every instance starts with the 0.75 s lifetime, and the scale
    /// is stored with it.
    /// </summary>
    public class FloatingHudText
    {
        public FloatingHudText(Vector2 pos, string text, float scale)
        {
            mPos = pos;
            mText = text;
            mLifeLeft = lifeTimeTotal;
            mScale = scale;
        }

        public Vector2 mPos;
        public string mText;
        public float mLifeLeft;
        public float mScale;

        private static float lifeTimeTotal = 0.75f;
    }

    private List<FloatingHudText> mFloatingText = new List<FloatingHudText>(10);
    /// <summary>
    /// Walks backward so RemoveAt does not skip entries. Positions are screen fractions: y drops by
    /// 0.1 per second, which moves the text up in GUI coordinates, about 0.075 of the height over
    /// its life.
    /// </summary>
    private void UpdateFloatingText()
    {
        float deltaTime = Time.deltaTime;

        for (int i = mFloatingText.Count - 1; i >= 0; i--)
        {
            mFloatingText[i].mLifeLeft -= deltaTime;
            if (mFloatingText[i].mLifeLeft <= 0)
            {
                mFloatingText.RemoveAt(i);
            }
            else
            {
                float rate = 0.1f;
                mFloatingText[i].mPos -= Vector2.up * deltaTime * rate;
            }
        }

    }

    /// <summary>
    /// Scales fractional positions by w and h into fixed 100x50 labels styled "playermessage"; it
    /// needs an active GUI pass.
    /// </summary>
    private void DrawFloatingText(float w, float h)
    {
        foreach (FloatingHudText ft in mFloatingText)
        {
            float x = w * ft.mPos.x;
            float y = h * ft.mPos.y;
            GUI.Label(new Rect(x, y, 100, 50), ft.mText, "playermessage");
        }
    }

    /// <summary>
    /// screenPos is a fraction of the drawing area, as DrawFloatingText scales it by width and
    /// height.
    /// </summary>
    public void AddFloatingText(Vector2 screenPos, string text)
    {
        FloatingHudText ft = new FloatingHudText(screenPos, text, 1.0f);
        mFloatingText.Add(ft);
    }

	/// <summary>
	/// Always false.
	/// </summary>
	public static bool IsDemo()
	{
		return false;
	}
}
