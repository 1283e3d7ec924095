/*
 * Runs the options screen: on enable it loads audio, sign-in, display, vsync, cloud-save and
 * controller state into the widgets, and OnScreenExit applies and saves what was changed.
 * Resolution and quality are held as indexes into Screen.resolutions and QualitySettings.names,
 * and the resolutionChanged and qualityChanged flags decide whether exit applies them. The
 * controls page lists each defined cInput action with its two bindings. Clicking a binding starts
 * a coroutine that waits for cInput's key scan, and the back button stays off until Update sees
 * Escape or MenuBack released. Controller profiles are indexes into parallel name and ID arrays
 * that SetupControllerProfiles fills.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NGUIScreen_Options : NGUIScreen_Base
{
	public UISlider musicVolume;
	public UISlider fxVolume;

	public UIButton LogInOutButton;
	public UILabel LogInOutLabel;

	public UIButton ResetButton;
	public UIToggle disableCloudSaves;
	public UILabel disableCloudSavesLabel;

	public UIButton backBtn;

	public UILabel controllerNameLabel;
	public UILabel controllerProfileLabel;

	// container of buttons on the options menu, so we can reposition if we need to
	// leftover from when we used to have more
	public UIGrid generalButtonGrid;

	public UIScrollView masterScrollView;
	public GameObject scrollBar;

	public GameObject page_General;
	public GameObject page_Visuals;
	public GameObject page_Controls;

	/// <summary>
	/// Filled from Screen.resolutions in EnableScreen, and currentResolution indexes it.
	/// </summary>
	Resolution[] allValidResolutions;
	string[] allValidQualitySettings;

	/// <summary>
	/// Parallel arrays: the name at an index labels the profile whose ID is at the same index.
	/// </summary>
	string[] allValidProfileNames;
	string[] allValidProfileIDs;

	/// <summary>
	/// The arrow handlers set these and EnableScreen clears them, so OnScreenExit calls
	/// Screen.SetResolution or QualitySettings.SetQualityLevel only for arrows pressed during this
	/// visit.
	/// </summary>
	bool resolutionChanged;
	bool qualityChanged;

	public UILabel resolutionLabel;
	public UILabel qualityLabel;

	public UIToggle fullscreenCheck;
	public UIToggle disableVSyncCheck;

	int currentResolution;
	int currentQualitySetting = 0;
	int currentControllerProfile = 0;

	public NGUI_ListPopulator inputButtonList;

	/// <summary>
	/// Action names shown on the controls page. The assign handlers index this array with the row's
	/// parsed object name, so the order matters.
	/// </summary>
	static string[] ButtonNames = {
			"Action",
			"MenuAction",
			"MenuBack",
			"Left",
			"Right",
			"Up",
			"Down",
			"Pause",
			"MenuPageLeft",
			"MenuPageRight",
			"Screenshot",
			"CameraToggle",
			"VRCamReset"
			};


	/// <summary>
	/// Matches Screen.width and Screen.height against allValidResolutions, so that array must be
	/// filled first. Example: a 1920x1080 window that matches entry 3 sets currentResolution to 3
	/// and the label to 1920x1080.
	/// </summary>
	private void FindCurrentResolution()
	{
		currentResolution = -1;

		// Find the current resolution
		int w = Screen.width;
		int h = Screen.height;
		
		for (int j = 0; j < allValidResolutions.Length; j++)
		{
			if ((allValidResolutions[j].width == w) && (allValidResolutions[j].height == h))
			{
				currentResolution = j;
				break;
			}
		}

		// unknown resolution? Choose the first
		if (currentResolution == -1) 
		{
			Debug.LogWarning("Error: Couldn't determine current resolution in settings. Resolution: " + w + "x" + h );
			currentResolution = 0;
		}
		else
		{	
			resolutionLabel.text = "" + allValidResolutions[currentResolution].width + "x" + allValidResolutions[currentResolution].height;
			UpdateCurrentResolution(currentResolution);
		}

	}

	void UpdateCurrentResolution(int index)
	{
		currentResolution = index;
		resolutionLabel.text = "" + allValidResolutions[currentResolution].width + "x" + allValidResolutions[currentResolution].height;

	}


	public override void EnableScreen()
	{
		base.EnableScreen();

		scrollBar.SetActive(true);
		InitializeInputList();

		UIEventListener.Get(ResetButton.gameObject).onClick = OnClickReset;

		resolutionChanged = false;
		qualityChanged = false;
		
		GameOptions options = Game().mOptions;
		
		musicVolume.value = options.mMusicVolume;
		fxVolume.value = options.mSfXVolume;	
		
		UIEventListener.Get(LogInOutButton.gameObject).onClick = onClickLogInOut;
		
		UpdateLogInOutBtn();
		
		// The slider handlers read UIProgressBar.current, so they work only as onChange callbacks
		// of these sliders.
		EventDelegate.Add(musicVolume.onChange, new EventDelegate.Callback(MusicVolumeChanged));
		EventDelegate.Add(fxVolume.onChange, new EventDelegate.Callback(SFXVolumeChanged));
		// hide cloud saves feature if we don't support it on this platform
		disableCloudSaves.gameObject.SetActive(Platform.SupportsSaveToCloud());
		
		generalButtonGrid.Reposition();

		// determine current quality settings
		allValidQualitySettings = QualitySettings.names;
		currentQualitySetting = 0;
		// Leaves currentQualitySetting at the active level when that level lies within the names
		// array, and at 0 otherwise.
		for (int j = 0; j < allValidQualitySettings.Length; j++)
		{
			if (QualitySettings.GetQualityLevel() == j)
			{
				currentQualitySetting = j;
				break;
			}
		}

		UpdateCurrentQuality(currentQualitySetting);


		// find and display current resolution
		allValidResolutions = Screen.resolutions;
		FindCurrentResolution();

		// the fullscreen checkbox
		fullscreenCheck.value = Screen.fullScreen;
		// OnScreenExit stores these keys as 1 or 0. A missing key reads as 0, which leaves the box
		// unticked.
		disableVSyncCheck.value = SaveGame.GetInt("disable_vsync", 0) == 1;
		disableCloudSaves.value = SaveGame.GetInt("disable_cloud_save", 0) == 1;

		// SetupControllerProfiles fills the arrays that UpdateControllerProfileAndLabel searches,
		// so it must run first.
		SetupControllerProfiles();
		UpdateControllerProfileAndLabel();

	}

	void ControlTabActivated()
	{
		InitializeInputList();
	}

	void SetupControllerProfiles()
	{
		allValidProfileNames = ControllerProfiles.GetAllProfileHumanReadableNames();
		allValidProfileIDs = ControllerProfiles.GetAllProfileIDs();
		currentControllerProfile = 0;
	}

	void UpdateCurrentQuality(int idx)
	{
		currentQualitySetting = idx;
		qualityLabel.text = allValidQualitySettings[idx];
	}
	
	// Called by the platform dependent code when the login state has been changed by the native code
	public void UpdateLogInOutBtn()
	{
		const bool SIGN_OUT = true;
		
		bool hasFocus = NGUIManager.SelectedObject() == LogInOutButton.gameObject;
		
		bool enableBtn = true;
		
		LogInOutButton.gameObject.SetActive(enableBtn);
		
		string labelText = "Sign In";
		
		if(Platform.IsSignedIn() == SIGN_OUT)
		{
			labelText = "Sign Out";
		}
		
		if(!enableBtn && hasFocus)
		{
			NGUIManager.SetSelectedObject(ResetButton.gameObject);
		}
		
		LogInOutLabel.text = labelText;
	}

	public override void OnScreenExit()
	{
		base.OnScreenExit();
		
		// A changed resolution is applied together with the fullscreen box value in one call.
		// Otherwise only the fullscreen mode is changed, and only when it differs from the box.
		if( resolutionChanged )
		{
			int w = allValidResolutions[currentResolution].width;
			int h = allValidResolutions[currentResolution].height;
			
			Debug.Log("Attempting to set resolution to: " + w + "x" + h );
			
			Screen.SetResolution(allValidResolutions[currentResolution].width, allValidResolutions[currentResolution].height, fullscreenCheck.value);
			
			Resolution res = Screen.currentResolution;
			Debug.Log("Resolution after change: " + res.width + "x" + res.height);
			
		}
		else // don't change resolution but change fullscreen check if needed
		{
			if(fullscreenCheck.value != Screen.fullScreen)
			{
				Screen.fullScreen = fullscreenCheck.value;
			}
		}

		// update current resolution for future use
		FindCurrentResolution();	

		// the quality settings
		if( qualityChanged )
		{
			QualitySettings.SetQualityLevel(currentQualitySetting);
		}
		// VSync is off when quality index 0 is chosen or the box is ticked, and one per frame
		// otherwise. For example, level 2 with the box clear gives vSyncCount 1.
		QualitySettings.vSyncCount = ((currentQualitySetting == 0) || disableVSyncCheck.value) ? 0 : 1;
		
		SaveGame.SetInt( "disable_cloud_save", (disableCloudSaves.value == false) ? 0 : 1);
		SaveGame.SetInt( "disable_vsync", (disableVSyncCheck.value == false) ? 0 : 1);

		// Rebuilds the two axes from the Left/Right and Down/Up actions, so bindings changed on
		// the controls page carry into the axes.
		cInput.SetAxis("Horiz", "Left", "Right");
		cInput.SetAxis("Vert", "Down", "Up");

		// In case the calling screen can change what the string displayed for a given action, here are updated
		RTSInput.UpdateUIControllerStrings();

		// Save options
		if (Game())
		{
			// The volume sliders wrote into mOptions while they were dragged, and the options are
			// saved here.
			Game().SerializeOptions(true);
			Game().SettingsSaved();
		}

		NGUIManager.Instance().SetNGUIKeyInputs();
	}

	/// <summary>
	/// maxLevel is fixed at 1, so the level prompt appears only when the player's level is below 1.
	/// Its two callbacks either force the player to that level or go on to the full reset prompt.
	/// Otherwise the code goes straight to the reset confirmation.
	/// </summary>
	void OnClickReset(GameObject obj)
	{
		int maxLevel = 1;

		if (maxLevel > GameState.Instance().mStats.Level)
		{
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Question"), string.Format(StringManager.GetString("promptMsg_ReturnToLevel"), maxLevel), DialogType.OK_CANCEL, delegate
			{
				ResetToLevel(maxLevel);
			}, 
			delegate
			{
				OnValidateReset();
			});
		}
		else
		{
			OnValidateReset();
		}
	}

	void OnValidateReset()
	{
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_ResetProgress"), StringManager.GetString("promptMsg_ResetWarning"), 
									  DialogType.OK_CANCEL, ResetDialogYES );
	}

	void ResetToLevel(int level)
	{
		GameState.Instance().mStatsLogic.ForceToLevelWithObjectives(GameState.Instance().mStats, level);
	}

	// reset all stats
	void ResetDialogYES()
	{
		if (Game())
		{
			// Clears all stats, then starts a coroutine on the game object that resyncs local high
			// scores with the leaderboard.
			Game().mStatsLogic.ResetAllStats(Game().mStats);
			Game().StartCoroutine(Game().SyncLocalHighscoresWithLeaderboard(true));
		}
	}
	
	/// <summary>
	/// Signing out refreshes the label itself two frames later. Signing in only starts the platform
	/// coroutine and leaves the label to UpdateLogInOutBtn or NotifyLoginChange.
	/// </summary>
	void onClickLogInOut(GameObject obj)
	{
		const bool SIGN_OUT = true;
		
		if(Platform.IsSignedIn() == SIGN_OUT)
		{
			Platform.SignOut();
			
			StartCoroutine(UpdateLogInOutBtn_Deferred());
		}
		else
		{
			StartCoroutine(Platform.SignIn());
		}
	}
	
	// Waiting for iOS logout process to ensure it has updated conncted state
	IEnumerator UpdateLogInOutBtn_Deferred()
	{
		// wait at least a frame before updating
		yield return null;

		// The second yield gives the platform one more frame to update its signed-in state before
		// the label is read.
		yield return null;

		UpdateLogInOutBtn();
	}
	
	// Native Platform code may keep in contact with the main Unity3D game.
	// This method can be called in order to change the current Login state
	public void NotifyLoginChange()
	{
		UpdateLogInOutBtn();
	}
	
	
    void MusicVolumeChanged()
    {
		// UIProgressBar.current is the slider that fired onChange. Its 0..1 value goes to both the
		// music generator and the options that are saved on exit.
		float t = UIProgressBar.current.value;
        Game().mMusicGenerator.SetMusicVolume(t);
        Game().mOptions.mMusicVolume=t;
    }
    void SFXVolumeChanged()
    {
		float t = UIProgressBar.current.value;
        Game().mMusicGenerator.SetSfxVolume(t);
        Game().mOptions.mSfXVolume=t;
       
    }	

	void onClickResolution_Next()
	{
		// Wraps to 0 past the end: with 5 resolutions, index 4 steps to 0.
		currentResolution = (currentResolution + 1) % allValidResolutions.Length;
		UpdateCurrentResolution(currentResolution);
		resolutionChanged = true;
	}
	void onClickResolution_Prev()
	{
		currentResolution--;

		// Wraps to the last entry: with 5 resolutions, index 0 steps back to 4.
		if (currentResolution < 0)
		{
			currentResolution = allValidResolutions.Length - 1;
		}

		UpdateCurrentResolution(currentResolution);
		resolutionChanged = true;
	}
	void onClickQuality_Next()
	{
		// Wraps around the same way as the resolution arrows, using the QualitySettings.names
		// count.
		currentQualitySetting = (currentQualitySetting + 1) % allValidQualitySettings.Length;
		UpdateCurrentQuality(currentQualitySetting);
		qualityChanged = true;
	}
	void onClickQuality_Prev()
	{
		currentQualitySetting--;

		if (currentQualitySetting < 0)
		{
			currentQualitySetting = allValidQualitySettings.Length - 1;
		}

		UpdateCurrentQuality(currentQualitySetting);
		qualityChanged = true;
	}



	public override GameObject GetDefaultSelectedButton()
	{
		return musicVolume.gameObject;
	}

	/// <summary>
	/// Builds one row for each action in ButtonNames that cInput has defined and skips the rest.
	/// Each row holds the localized action name and images for the first and second bindings, taken
	/// from the current controller profile.
	/// </summary>
	public void InitializeInputList()
	{
		string controllerName = ControllerProfiles.GetPlayerJoystickName();

		ControllerProfile profile = RTSInput.CurrentProfile();

		List<System.Collections.Hashtable> data = new List<System.Collections.Hashtable>();

		for (int i = 0; i < ButtonNames.Length; i++)
		{
			if (cInput.IsKeyDefined(ButtonNames[i]))
			{
				System.Collections.Hashtable binding = new System.Collections.Hashtable();

				binding["action"] = StringManager.GetString("InputName_" + ButtonNames[i]);
	
				// get bindings for buttonNames[i] and convert them to strings
				string	inputBinding1 = cInput.GetText(ButtonNames[i], 1);
				string	inputBinding2 = cInput.GetText(ButtonNames[i], 2);	// a hacky way to get the second dude

				// The last argument is false for the first binding and true for the second,
				// matching buttonIndex != 1 in DoInputBinding.
				binding["button_0"] = ControllerProfiles.GetUIImageForProfile(profile, inputBinding1, false);
				binding["button_1"] = ControllerProfiles.GetUIImageForProfile(profile, inputBinding2, true);

				data.Add(binding);
			}
		}

		inputButtonList.SetListData(data);

		// Navigation is rebuilt after SetListData because SetupKeys walks the list's current
		// children.
		SetupKeys();
	}

	/// <summary>
	/// Chains each row's btn_0 and btn_1 into two vertical columns for key navigation. The walk
	/// starts at the list's own onUp target, so the first row's buttons both point up to it. Each
	/// later row points up to the button in the same column of the row above. An onDown is written
	/// only when it is empty, so links already set are kept. The last row's buttons point down to
	/// the list's onDown.
	/// </summary>
	public void SetupKeys()
	{
		UIKeyNavigation listKeyNav = inputButtonList.gameObject.GetComponent<UIKeyNavigation>();

		if (listKeyNav)
		{
			Transform listTransform = inputButtonList.transform;

			int childCount = listTransform.childCount;

						
			GameObject currentGO		= listKeyNav.onUp;
			GameObject previousGO	= listKeyNav.onUp;

			UIKeyNavigation previousKeyNav	= previousGO ? previousGO.GetComponent<UIKeyNavigation>() : null;
			UIKeyNavigation currentKeyNav	= currentGO ? currentGO.GetComponent<UIKeyNavigation>() : null;

			// setup all children
			for (int i = 0; i < childCount; ++i)
			{			
				Transform child = listTransform.GetChild(i);

				// Each row needs children named btn_0 and btn_1, because .gameObject on a missing
				// child throws.
				GameObject childButton0		= child.FindChild("btn_0").gameObject;
				GameObject childButton1		= child.FindChild("btn_1").gameObject;

				UIKeyNavigation button0KeyNav		= childButton0.GetComponent<UIKeyNavigation>();
				UIKeyNavigation button1KeyNav		= childButton1.GetComponent<UIKeyNavigation>();

				if(button0KeyNav && button1KeyNav)
				{
					button0KeyNav.onUp = previousGO;
					button1KeyNav.onUp = currentGO;
					
					// link down
					
					if(previousKeyNav && (previousKeyNav.onDown == null))
					{
						previousKeyNav.onDown = childButton0;
					}
					
					// On the first row both trackers hold the same object above the list. The
					// branch above already gave it btn_0, so this check finds onDown set and skips
					// it.
					if(currentKeyNav && (currentKeyNav.onDown == null))
					{			
						currentKeyNav.onDown = childButton1;
					}
					
					// main container
					
					if(i == childCount -1)
					{
						button0KeyNav.onDown = listKeyNav.onDown;
						button1KeyNav.onDown = listKeyNav.onDown;
					}
				}


				// The trackers always move on to this row. A row that lacks a navigation component
				// therefore passes null to the next row's up link in that column.
				previousKeyNav = button0KeyNav;

				previousGO = button0KeyNav ? button0KeyNav.gameObject : null;

				currentKeyNav = button1KeyNav;

				currentGO	= button1KeyNav ? button1KeyNav.gameObject : null;
			}
		}
	}

	/// <summary>
	/// Left mouse cannot be bound to MenuAction or MenuBack, and every other action allows it
	/// again.
	/// </summary>
	public void SetupForbiddenKeys(string action)
	{
		if (string.Equals(action, "MenuAction") || string.Equals(action, "MenuBack"))
		{
			cInput.ForbidKey(KeyCode.Mouse0);

		}
		else
		{
			cInput.UnforbidKey(KeyCode.Mouse0);
		}
	}


	/// <summary>
	/// The parent row's object name must be an integer index into ButtonNames, or int.Parse throws.
	/// Slot 1 is the first binding, and ClickAssignButton1 uses slot 2.
	/// </summary>
	public void ClickAssignButton0(GameObject source)
	{		
		GameObject parent = source.transform.parent.gameObject;

		int actionIndex = int.Parse(parent.name);
		
		SetupForbiddenKeys(ButtonNames[actionIndex]);

		// Starts cInput's scan for a new key in slot 1, and DoInputBinding waits for that scan to
		// end.
		cInput.ChangeKey(ButtonNames[actionIndex], 1);

		UILabel controlLabel = source.transform.FindChild("label").gameObject.GetComponent<UILabel>();

		StartCoroutine(DoInputBinding(source, actionIndex, 1, controlLabel));
	}

	public void ClickAssignButton1(GameObject source)
	{		
		GameObject parent = source.transform.parent.gameObject;
		
		int actionIndex = int.Parse(parent.name);
		
		SetupForbiddenKeys(ButtonNames[actionIndex]);

		cInput.ChangeKey(ButtonNames[actionIndex], 2);

		UILabel controlLabel = source.transform.FindChild("label").gameObject.GetComponent<UILabel>();
		
		StartCoroutine(DoInputBinding(source, actionIndex, 2, controlLabel));
	}

	/// <summary>
	/// Keeps the back button off and the clicked button unclickable while cInput scans, then shows
	/// the new binding and reselects the button. The back button is not turned back on here:
	/// backBtnDisabled stays true, so Update re-enables it once Escape or MenuBack is released.
	/// </summary>
	IEnumerator DoInputBinding(GameObject sourceButton, int actionIndex, int buttonIndex, UILabel label)
	{
		// kind of an ugly but necessary way to disable back event temporarily
		SetBackBtnEnabled(false);
		backBtnDisabled = true;

		NGUIManager.ActivateCodeEvent("ActivateStandardDialog");

		label.text = "[Press Key...]";
		
		// With the collider off, further clicks on this button cannot start a second scan while
		// one runs.
		sourceButton.GetComponent<Collider>().enabled = false;
		sourceButton.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
		NGUIManager.SetSelectedObject(null);
		// Polls once per frame until cInput reports that the scan has finished.
		while(cInput.scanning)
		{	
			yield return null;
		}
		string button = cInput.GetText(ButtonNames[actionIndex], buttonIndex);


		label.text = ControllerProfiles.GetUIImageForProfile(RTSInput.CurrentProfile(), button, buttonIndex != 1);

		backBtnDisabled = true;

		sourceButton.GetComponent<Collider>().enabled = true;
		sourceButton.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
		NGUIManager.SetSelectedObject(sourceButton);

		NGUIManager.ActivateCodeEvent("DeactivateStandardDialog");
	}

	void SetBackBtnEnabled(bool enable)
	{
		backBtn.enabled = enable;
		backBtn.gameObject.GetComponent<NGUI_SpecialKeyBinding>().enabled = enable;
	}

	/// <summary>
	/// Clears the flag at once, so Update starts only one of these coroutines per release, then
	/// waits two frames before turning the back button on.
	/// </summary>
	IEnumerator ReEnableBackButton()
	{
		print("Re-enabling back button...");
		backBtnDisabled = false;

		// NGUI bug(?) needed to wait two frames for it to register again
		yield return null;
		yield return null;

		SetBackBtnEnabled(true);
	}

	bool backBtnDisabled = false;

	void Update()
	{
		// Holding L and U together opens the level entry prompt. The DialogIsActive check keeps it
		// from opening again on every frame while it is shown.
		if(Input.GetKey(KeyCode.L) && Input.GetKey(KeyCode.U) && !NGUIManager.Instance().DialogIsActive())
		{
			OnClickLevelup(null);
		}
		
		if (Input.GetKeyUp(KeyCode.Escape) && backBtnDisabled)
		{
			StartCoroutine(ReEnableBackButton());
		}
		else if (cInput.GetKeyUp("MenuBack") && backBtnDisabled)
		{
			StartCoroutine(ReEnableBackButton());
		}

		// Runs every frame, so a newly connected controller's name appears without reopening the
		// screen.
		UpdateControllerName();
	}


	void OnClickLevelup(GameObject source)
	{
		GameState game = GameState.Instance();
		
		NGUIManager.Instance().DialogWithInput("LEVEL UP", "Please enter your desired player level. Use responsibly :)", true, true, delegate(string input) {
			          
					int level = 0;
					// Input that is not an integer is ignored. A valid level is forced, saved, and
					// confirmed with a dialog that shows the resulting level.
					if(int.TryParse(input, out level))
					{
						game.mStatsLogic.ForceToLevelWithObjectives(game.mStats, level);
						SaveGame.Save(false, false, false);
						NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Finished"), "Level set to: " + game.mStats.Level, DialogType.OK);
					}
					return "";
				}, null
			);
	}

	// ===============================================
	//
	// START - CONTROLLER / PROFILE DISPLAY

	public void UpdateControllerName()
	{
		string controllerName = ControllerProfiles.GetPlayerJoystickName();
		
		controllerNameLabel.text = "Controller Detected: " + controllerName;
	}

	/// <summary>
	/// The loop does not break, so the last matching ID wins, and an ID not in the list leaves
	/// index 0.
	/// </summary>
	public void UpdateControllerProfileAndLabel()
	{
		currentControllerProfile = 0;

		string id = RTSInput.CurrentProfileID();

		for(int i = 0; i < allValidProfileIDs.Length; ++i)
		{
			if(id == allValidProfileIDs[i])
			{
				currentControllerProfile = i;
			}
		}
		
		controllerProfileLabel.text = allValidProfileNames[currentControllerProfile];
	}

	/// <summary>
	/// After the profile is set, the index is found again from RTSInput's current ID. The UI
	/// strings and binding rows are then rebuilt for the new profile.
	/// </summary>
	void SetControllerProfile(int newIdx)
	{
		currentControllerProfile = newIdx;
		
		string id = allValidProfileIDs[currentControllerProfile]; 

		RTSInput.SetControllerProfile(id, true);
		
		UpdateControllerProfileAndLabel();
		
		RTSInput.UpdateUIControllerStrings();
		
		InitializeInputList();
	}

	public void onClickProfile_Next()
	{
		// Wraps to 0 past the last profile; onClickProfile_Prev wraps from 0 to the last one.
		currentControllerProfile = (currentControllerProfile + 1) % allValidProfileNames.Length;
		
		SetControllerProfile(currentControllerProfile);
	}

	public void onClickProfile_Prev()
	{
		currentControllerProfile--;
		
		if (currentControllerProfile < 0)
		{
			currentControllerProfile = allValidProfileNames.Length - 1;
		}

		SetControllerProfile(currentControllerProfile);

	}

	// reset the controller bindings back to their defaults
	public void	OnClick_ResetController()
	{
		// Resets all bindings, then refreshes the profile label, the UI strings and the binding
		// rows in the same way SetControllerProfile does.
		RTSInput.ResetAllInputs(true);
		
		UpdateControllerProfileAndLabel();
		
		RTSInput.UpdateUIControllerStrings();
		
		InitializeInputList();
	}

	// END - CONTROLLER / PROFILE DISPLAY
	// ===============================================
	
}
