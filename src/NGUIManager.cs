using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's UI manager, on the scene object "NGUICamera". Shows the screens of each game state,
/// runs the UI code events, forwards the dialogs, keeps the stack of enabled screens and the
/// selection.
/// </summary>
public class NGUIManager : MonoBehaviour
{
	/// <summary>
	/// A code event: the objects it shows and hides. Events with built-in behaviour run both.
	/// </summary>
	[System.Serializable]
	public class CodeEvent
	{
		public string name;
		public GameObject[] activate = new GameObject[0];
		public GameObject[] deactivate = new GameObject[0];
	}

	public NGUIScreen_Launch screen_Launch;
	public NGUIScreen_Worlds screen_Worlds;
	public NGUIScreen_Options screen_Options;
	public NGUIScreen_Player screen_Player;
	public NGUIScreen_Leaderboards screen_Leaderboards;
	public NGUIScreen_ObjectivesPanel screen_Objectives;
	public GameObject screen_GameOver;
	public NGUIScreen_GameHud gameHUD;
	public NGUIScreen_Login loginScreen;
	public NGUIScreen_GenericDialog genericDialog;
	public NGUIScreen_RatingDialog ratingDialog;
	public GameObject splashScreen;

	public List<CodeEvent> codeEvents = new List<CodeEvent>();

	// Screen highlight (tutorial pointer): frame moved over the target, text, optional OK button.
	public GameObject highlightRoot;
	public Transform highlightFrame;
	public UILabel highlightLabel;
	public GameObject highlightButton;

	// "World by author" message shown when entering a portal world.
	public GameObject userWorldMsgObj;
	public UILabel userWorldMsgLabel;

	public CurrentGameState mCurrentState;

	public static bool isShowingHighlight;
	public static bool IsStandardDialogActive;
	// Screen to show again on return to the menu (the world browser a world was started from).
	public static GameObject returnToMenuActiveScreen;

	static NGUIManager instance;
	static GameObject lockedSelection;
	bool initialized;
	List<NGUIScreen_Base> screenStack = new List<NGUIScreen_Base>();

	public static NGUIManager Instance()
	{
		if (!instance) instance = FindObjectOfType<NGUIManager>();
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	public void Init()
	{
		instance = this;
		foreach (GameObject go in AllScreens()) go.SetActive(false);
		genericDialog.gameObject.SetActive(false);
		ratingDialog.gameObject.SetActive(false);
		loginScreen.gameObject.SetActive(false);
		highlightRoot.SetActive(false);
		userWorldMsgObj.SetActive(false);
		UIEventListener.Get(highlightButton).onClick = delegate(GameObject go) { EndScreenHighlight(); };
		initialized = true;
	}

	GameObject[] AllScreens()
	{
		return new GameObject[] { screen_Launch.gameObject, screen_Worlds.gameObject, screen_Options.gameObject, screen_Player.gameObject,
			screen_Leaderboards.gameObject, screen_GameOver, gameHUD.gameObject };
	}

	void Update()
	{
		if (!initialized) return;

		if (lockedSelection && UICamera.selectedObject != lockedSelection)
			UICamera.selectedObject = lockedSelection;

		NGUIScreen_Base top = TopMostScreen();
		if (top && !UICamera.inputHasFocus) {
			if (cInput.GetButtonDown("MenuPageLeft")) top.BrowseLeft();
			if (cInput.GetButtonDown("MenuPageRight")) top.BrowseRight();
		}
	}

	//
	// Game states and code events
	//

	// Shows the screen of the new state and hides the others (menus opened on top included). A round
	// starts with all hidden: the Player shows the HUD once the ship is under way.
	public void NotifyStateChange(CurrentGameState s)
	{
		mCurrentState = s;
		GameObject shown = null;
		if (s == CurrentGameState.GS_LaunchScreen) shown = screen_Launch.gameObject;
		else if (s == CurrentGameState.GS_GameOver) shown = screen_GameOver;

		foreach (GameObject go in AllScreens()) {
			if (go != shown) go.SetActive(false);
		}
		if (shown) shown.SetActive(true);

		if (s == CurrentGameState.GS_LaunchScreen && returnToMenuActiveScreen) {
			returnToMenuActiveScreen.SetActive(true);
			returnToMenuActiveScreen = null;
		}
	}

	public static void ActivateCodeEvent(string name)
	{
		NGUIManager m = Instance();
		switch (name) {
		case "ActivateLoginDialog": m.loginScreen.gameObject.SetActive(true); break;
		case "SplashScreen_Fade": if (m.splashScreen) m.splashScreen.SetActive(false); break;
		case "GameHud_Activate": m.gameHUD.gameObject.SetActive(true); break;
		case "DeathScreen_Activate": m.screen_GameOver.SetActive(true); break;
		case "DeathScreen_RestartBtn_Activate": m.screen_GameOver.GetComponent<NGUIScreen_GameOver>().playAgainBtn.SetActive(true); break;
		case "Hud_Message_Activate": m.gameHUD.hudMsgObj.SetActive(true); break;
		case "Hud_Message_Deactivate": m.gameHUD.HudMessageDeactivated(); break;
		case "ActivateStandardDialog": IsStandardDialogActive = true; break;
		case "DeactivateStandardDialog": IsStandardDialogActive = false; break;
		}

		foreach (CodeEvent e in m.codeEvents) {
			if (e.name != name) continue;
			foreach (GameObject go in e.deactivate) go.SetActive(false);
			foreach (GameObject go in e.activate) go.SetActive(true);
		}
	}

	// The standard dialog is the modal state raised while a system overlay or a key rebind is up.
	public static void ActivateStandardUIDialog()
	{
		ActivateCodeEvent("ActivateStandardDialog");
	}

	public static void DeactivateStandardUIDialog()
	{
		ActivateCodeEvent("DeactivateStandardDialog");
	}

	//
	// Dialogs
	//

	public void Dialog(string title, string msg, DialogType type = DialogType.OK, GenericDialogMessage onOK = null, GenericDialogMessage onCancel = null, GenericDialogMessage onNo = null)
	{
		genericDialog.DoDialog(title, msg, type, onOK, onCancel, onNo);
	}

	public void DialogWithInput(string title, string msg, bool showOK, bool showCancel, StringDialogMessageValidate onOK, GenericDialogMessage onCancel)
	{
		genericDialog.DoDialogWithInput(title, msg, showOK, showCancel, onOK, onCancel);
	}

	public void RatingDialog(string title, float start, float min, float max, int steps, GenericRatingDialogMessage onOK, GenericDialogMessage onCancel)
	{
		ratingDialog.DoDialog(title, start, min, max, steps, onOK, onCancel);
	}

	// Closes the generic or rating dialog without running its callbacks.
	public void DialogClose()
	{
		if (genericDialog.gameObject.activeSelf) genericDialog.OnScreenExit();
		if (ratingDialog.gameObject.activeSelf) ratingDialog.OnScreenExit();
	}

	public bool DialogIsActive()
	{
		return genericDialog.gameObject.activeInHierarchy || ratingDialog.gameObject.activeInHierarchy || loginScreen.gameObject.activeInHierarchy;
	}

	public static bool DrawingDialog()
	{
		return Instance().DialogIsActive();
	}

	public void UserWorldMsg_Activate(string world, string author)
	{
		userWorldMsgLabel.text = world + "\nby " + author;
		userWorldMsgObj.SetActive(true);
	}

	public void UserWorldMsg_Deactivate()
	{
		userWorldMsgObj.SetActive(false);
	}

	//
	// Screen stack and selection
	//

	public void PushScreen(NGUIScreen_Base screen)
	{
		screenStack.Remove(screen);
		screenStack.Add(screen);
	}

	public void RemoveScreen(NGUIScreen_Base screen)
	{
		screenStack.Remove(screen);
	}

	public static NGUIScreen_Base TopMostScreen()
	{
		List<NGUIScreen_Base> stack = Instance().screenStack;
		return stack.Count > 0 ? stack[stack.Count - 1] : null;
	}

	public static GameObject SelectedObject()
	{
		return UICamera.selectedObject;
	}

	// Ignored while the selection is locked to another button.
	public static void SetSelectedObject(GameObject go)
	{
		if (lockedSelection && go != lockedSelection) return;
		UICamera.selectedObject = go;
	}

	// Selects the default button of the top-most screen.
	public void DoAutoSelect()
	{
		NGUIScreen_Base top = TopMostScreen();
		if (top) SetSelectedObject(top.GetDefaultSelectedButton());
	}

	public void LockSelectionToButton(GameObject button)
	{
		lockedSelection = button;
		UICamera.selectedObject = button;
	}

	public void UnlockButtonSelection()
	{
		lockedSelection = null;
	}

	public void DoScreenHighlight(GameObject target, string text, bool showButton, float sizePct)
	{
		isShowingHighlight = true;
		highlightFrame.position = target.transform.position;
		highlightFrame.localScale = Vector3.one * sizePct;
		highlightLabel.text = text;
		highlightButton.SetActive(showButton);
		highlightRoot.SetActive(true);
		if (showButton) SetSelectedObject(highlightButton);
	}

	public void EndScreenHighlight()
	{
		isShowingHighlight = false;
		highlightRoot.SetActive(false);
		DoAutoSelect();
	}

	//
	// Notifications and helpers
	//

	public void NotifyDLCUpdated()
	{
		screen_Worlds.DLCUpdated();
	}

	public void OnPlayerPanelExit()
	{
		screen_GameOver.SendMessage("OnPlayerPanelDismissed", SendMessageOptions.DontRequireReceiver);
	}

	// Menu keys are read through cInput action names each frame, so a rebind needs nothing more here.
	public void SetNGUIKeyInputs()
	{
	}

	public static void UpdateLabel(string objName, string text)
	{
		GameObject.Find(objName).GetComponent<UILabel>().text = text;
	}

	// Detaches the children first so the parent is empty at once, then destroys them.
	public static void DeleteAllChildren(GameObject go)
	{
		Transform t = go.transform;
		for (int i = t.childCount - 1; i >= 0; i--) {
			Transform child = t.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}
	}
}
