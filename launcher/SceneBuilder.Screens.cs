// The NGUI screens under the NGUI camera: each screen the code opens, with the widgets it looks up or binds,
// and the button handlers a prefab would wire in the inspector.
using System;
using System.Reflection;
using UnityEngine;

public partial class SceneBuilder
{
	void BuildScreens(GameObject nguiCamera, NGUIManager mgr)
	{
		mgr.screen_Launch = BuildLaunch(nguiCamera, mgr);
		mgr.screen_Worlds = BuildWorlds(nguiCamera);
		mgr.screen_Options = BuildOptions(nguiCamera);
		mgr.screen_Player = BuildPlayer(nguiCamera);
		mgr.screen_Leaderboards = BuildLeaderboards(nguiCamera);
		mgr.screen_GameOver = BuildGameOver(nguiCamera, mgr);
		mgr.gameHUD = BuildHud(nguiCamera, mgr);

		// Tutorial highlight and the "world by author" message.
		GameObject hl = W(mgr, "highlightRoot", nguiCamera);
		W(mgr, "highlightFrame", hl);
		W(mgr, "highlightLabel", hl);
		Btn(W(mgr, "highlightButton", hl), "OK");
		W(mgr, "userWorldMsgLabel", W(mgr, "userWorldMsgObj", nguiCamera));

		// Dialogs last, so they sit above the screens.
		NGUIScreen_GenericDialog dlg = NewScreen<NGUIScreen_GenericDialog>(nguiCamera, "genericDialog");
		W(dlg, "title");
		W(dlg, "msg");
		W(dlg, "inputBox");
		dlg.inputBox.label = Child<UILabel>(dlg.inputBox.gameObject, "label");
		W(dlg, "inputPrompt");
		GameObject grid = W(dlg, "buttonGrid");
		string[,] dlgButtons = { { "okButton", "OK" }, { "cancelButton", "Cancel" }, { "noButton", "NO" } };
		for (int i = 0; i < dlgButtons.GetLength(0); i++)
			Btn(W(dlg, dlgButtons[i, 0], grid), dlgButtons[i, 1]).AddComponent<UIKeyNavigation>();
		mgr.genericDialog = dlg;

		NGUIScreen_RatingDialog rate = NewScreen<NGUIScreen_RatingDialog>(nguiCamera, "ratingDialog");
		W(rate, "title");
		W(rate, "slider");
		EventDelegate.Add(rate.slider.onChange, rate.OnSliderChange);
		W(rate, "ratingLabel");
		Btn(W(rate, "okButton", null, "ratingOkButton"), "OK");
		Btn(W(rate, "cancelButton", null, "ratingCancelButton"), "Cancel");
		Btn(W(rate, "downVoteButton"), "-");
		Btn(W(rate, "upVoteButton"), "+");
		mgr.ratingDialog = rate;

		NGUIScreen_Login login = NewScreen<NGUIScreen_Login>(nguiCamera, "loginScreen");
		W(login, "usernameInput", null, "username");
		login.usernameInput.label = Child<UILabel>(login.usernameInput.gameObject, "label");
		W(login, "passwordInput", null, "password");
		Btn(W(login, "okButton", null, "loginOkButton"), "OK");
		Btn(W(login, "cancelButton", null, "loginCancelButton"), "Cancel");
		W(login, "errorLabel");
		mgr.loginScreen = login;
	}

	NGUIScreen_Launch BuildLaunch(GameObject cam, NGUIManager mgr)
	{
		NGUIScreen_Launch s = NewScreen<NGUIScreen_Launch>(cam, "screen_Launch");
		mgr.splashScreen = W(s, "splashScreen");
		W(s, "splashScreenLabel", s.splashScreen);
		// Menu rows {buttonName, OnClick}; the list object is also the grid whose first row gets the focus.
		s.modeListContainerGrid = W(s, "modeList");
		ListOf(s.modeListContainerGrid, Row("modeRow", "buttonName"));
		// News rows {headline, text, image URL}; a click opens the item's URL.
		GameObject news = W(s, "newsRootObj");
		W(s, "fetchingNewsLabel", news);
		GameObject newsRow = Row("newsRow", "headline", "text");
		Child<UITexture>(newsRow, "image");
		OnClick(newsRow, s, "OnNewsItemClicked");
		ListOf(W(s, "latestNewsList", news), newsRow);
		AutoWire(s);
		return s;
	}

	NGUIScreen_Worlds BuildWorlds(GameObject cam)
	{
		NGUIScreen_Worlds s = NewScreen<NGUIScreen_Worlds>(cam, "screen_Worlds");
		WorldBrowser wb = W(s, "worldBrowser").GetComponent<WorldBrowser>();
		// The preview template sits active under the root the previews slide on; Init takes that root and hides it.
		GameObject preview = W(wb, "previewPrefab", Child(wb.gameObject, "previews"), "preview");
		foreach (string l in new[] { "name", "author", "description" })
			Child<UILabel>(preview, l);
		Child<UILabel>(preview, "createdby").text = "created by";
		preview.transform.Find("createdby").gameObject.SetActive(false);	// shown for community worlds only
		Child<UITexture>(preview, "texture");
		Child<UISprite>(preview, "lockicon");
		Child<UISprite>(preview, "showBadge");
		wb.itemLookup = new NGUI_ListPopulator.ListItemLookup[0];
		Child<UILabel>(W(wb, "loadingPreviewPrefab", null, "loadingPreview"), "label").text = "Loading...";
		OnClick(Btn(W(wb, "btn_Prev", null, "prevWorldBtn"), "<"), wb, "OnWorld_Prev");
		OnClick(Btn(W(wb, "btn_Next", null, "nextWorldBtn"), ">"), wb, "OnWorld_Next");
		AutoWire(wb);
		// Buttons for the selected world {Size, label, OnClick}.
		ListOf(W(s, "buttonGrid"), Row("worldButtonRow", "label"));
		// No Escape binding here: the screens opened over this one (leaderboards, ship) take Escape.
		BackButton(W(s, "backBtn", null, "worldsBackBtn"), s, false);
		return s;
	}

	NGUIScreen_Options BuildOptions(GameObject cam)
	{
		NGUIScreen_Options s = NewScreen<NGUIScreen_Options>(cam, "screen_Options");
		W(s, "musicVolume");
		W(s, "fxVolume");
		GameObject grid = W(s, "generalButtonGrid");
		s.LogInOutLabel = LabelOf(Btn(W(s, "LogInOutButton", grid), "Sign In"));
		Btn(W(s, "ResetButton", grid), "Reset Progress");
		// Value labels with their arrow buttons: resolutionPrev/Next, qualityPrev/Next, profilePrev/Next.
		string[,] arrows = { { "resolution", "Resolution", "resolutionLabel" }, { "quality", "Quality", "qualityLabel" }, { "profile", "Profile", "controllerProfileLabel" } };
		for (int i = 0; i < arrows.GetLength(0); i++)
		{
			GameObject label = W(s, arrows[i, 2]);
			OnClick(Btn(Child(label, arrows[i, 0] + "Prev"), "<"), s, "onClick" + arrows[i, 1] + "_Prev");
			OnClick(Btn(Child(label, arrows[i, 0] + "Next"), ">"), s, "onClick" + arrows[i, 1] + "_Next");
		}
		OnClick(Btn(Child(s.gameObject, "resetControllerBtn"), "Reset Controller"), s, "OnClick_ResetController");
		// Check boxes, toggled by a click.
		Btn(W(s, "fullscreenCheck"), "Fullscreen");
		Btn(W(s, "disableVSyncCheck"), "Disable VSync");
		Btn(W(s, "disableCloudSaves"), "Disable Cloud Saves");
		// Binding rows {action, button_0, button_1}, named by index; btn_0 / btn_1 start a rebind of that column.
		GameObject inputRow = Row("inputRow", "action");
		for (int i = 0; i < 2; i++)
		{
			GameObject b = Btn(Child(inputRow, "btn_" + i), "");
			b.AddComponent<UIKeyNavigation>();
			OnClick(b, s, "ClickAssignButton" + i);
		}
		NGUI_ListPopulator inputs = ListOf(W(s, "inputButtonList"), inputRow);
		inputs.gameObject.AddComponent<UIKeyNavigation>();
		inputs.itemLookup = new[] { Lookup("button_0", "btn_0/label"), Lookup("button_1", "btn_1/label") };
		// The back button is a UIButton so that disabling it during a rebind blocks it.
		BackButton(W(s, "backBtn", null, "optionsBackBtn"), s);
		AutoWire(s);
		return s;
	}

	NGUIScreen_Player BuildPlayer(GameObject cam)
	{
		NGUIScreen_Player s = NewScreen<NGUIScreen_Player>(cam, "screen_Player");
		// The ship with the wing decal projectors both badge pages paint.
		GameObject ship = W(s, "shipScalar");
		Projector left = Child<Projector>(ship, "leftWing"), right = Child<Projector>(ship, "rightWing");
		left.material = Mat("leftWing");
		right.material = Mat("rightWing");
		for (int i = 0; i < s.abilitySlots.Length; i++)
			Child<UISprite>(s.abilitySlots[i] = Child(s.gameObject, "abilitySlot" + i), "icon");

		// Pages laid out by pageParent's grid: abilities, left badges, right badges, stats.
		GameObject pages = W(s, "pageParent");
		pages.AddComponent<UIGrid>();
		GameObject abilityRow = Row("abilityRow", "name", "description");
		Child<UISprite>(abilityRow, "icon");
		// The overlay marks an assigned ability (a chosen decal below); its label lets `show` see it.
		Child<UILabel>(Child<UISprite>(abilityRow, "overlay").gameObject, "label").text = "EQUIPPED";
		OnClick(abilityRow, s, "onClickAssignAbility");
		ListOf(W(s, "abilitiesList", W(s, "abilitiesPage", pages)), abilityRow);

		GameObject badgeRow = Row("badgeRow", "name");
		Child<UITexture>(badgeRow, "icon");
		Child<UILabel>(Child<UISprite>(badgeRow, "overlay").gameObject, "label").text = "ON WING";
		W(s, "badgesLeftScreen", pages);
		W(s, "badgesRightScreen", pages);
		s.badgesRightScreen.isRightWing = true;
		foreach (NGUIScreen_Badge b in new[] { s.badgesLeftScreen, s.badgesRightScreen })
		{
			b.leftWing = left;
			b.rightWing = right;
			ListOf(W(b, "availableBadgeList"), badgeRow);
			AutoWire(b);
		}

		W(s, "statsScreen", pages);
		GameObject stats = W(s.statsScreen, "statsList");
		GameObject template = Child(stats, "StatsTemplate");
		Child<UILabel>(template, "stats_name");
		Child<UILabel>(template, "stats_description");
		ListOf(stats, template);

		OnClick(Btn(W(s, "btn_Prev", null, "prevPageBtn"), "<"), s, "BrowseLeft");
		OnClick(Btn(W(s, "btn_Next", null, "nextPageBtn"), ">"), s, "BrowseRight");
		BackButton(Child(s.gameObject, "playerBackBtn"), s);
		AutoWire(s);
		return s;
	}

	NGUIScreen_Leaderboards BuildLeaderboards(GameObject cam)
	{
		NGUIScreen_Leaderboards s = NewScreen<NGUIScreen_Leaderboards>(cam, "screen_Leaderboards");
		ListOf(W(s, "scoreList"), Row("scoreRow", "ranklabel", "username", "score"));
		// Clicks are wired by the screen itself.
		string[,] buttons = { { "prevButton", "<" }, { "nextButton", ">" } };
		for (int i = 0; i < buttons.GetLength(0); i++)
			Btn(W(s, buttons[i, 0]), buttons[i, 1]);
		Btn(W(s, "backButton", null, "leaderboardsBackBtn"), "Back").AddComponent<NGUI_SpecialKeyBinding>();
		AutoWire(s);
		return s;
	}

	GameObject BuildGameOver(GameObject cam, NGUIManager mgr)
	{
		NGUIScreen_GameOver s = NewScreen<NGUIScreen_GameOver>(cam, "screen_GameOver");
		W(s, "scoreLabel", null, "ScoreLabel");	// found by name (NGUIManager.UpdateLabel)
		// These labels get an "OnClick" message (their swap tween in the prefab); a listener receives it.
		UIEventListener.Get(W(s, "rankLabel"));
		UIEventListener.Get(W(s, "endGameRunStatsLabel"));

		NGUIScreen_ObjectivesPanel p = W(s, "objectivesPanel").GetComponent<NGUIScreen_ObjectivesPanel>();
		for (int i = 0; i < 3; i++)
		{
			GameObject o = Child(p.gameObject, "objective" + i);
			p.objectiveLabels[i] = Child<UILabel>(o, "objectiveLabel");
			p.progressLabels[i] = Child<UILabel>(o, "progressLabel");
			p.completedMarks[i] = Child(o, "completedMark");
			p.abilityIcons[i] = Child<UISprite>(p.gameObject, "abilityIcon" + i);
		}
		AutoWire(p);
		mgr.screen_Objectives = p;

		// Configure Ship: ends the ability hint, then opens the ship screen on top.
		GameObject configure = Btn(W(s, "configureShipBtn"), "Configure Ship");
		OnClick(configure, s, "OnClickGameOver_PlayerScreen");
		UIEventListener.Get(configure).onClick += go => mgr.screen_Player.EnableScreen();
		// Play again and Home are looked up by name and wired when the end sequence finishes.
		Btn(W(s, "playAgainBtn", null, "PlayAgainBtn"), "Play Again");
		GameObject home = Btn(Child(s.gameObject, "HomeBtn"), "Home");
		Btn(W(s, "leaderboardBtn"), "Leaderboard");
		Btn(W(s, "shareBtn"), "Share");
		AutoWire(s);

		// Both stay hidden from the start of the end sequence until it is done.
		mgr.codeEvents.Add(new NGUIManager.CodeEvent { name = "DeathScreen_Left_Activate", deactivate = new[] { s.playAgainBtn, home } });
		mgr.codeEvents.Add(new NGUIManager.CodeEvent { name = "DeathScreen_RestartBtn_Activate", activate = new[] { home } });
		return s.gameObject;
	}

	NGUIScreen_GameHud BuildHud(GameObject cam, NGUIManager mgr)
	{
		NGUIScreen_GameHud s = NewScreen<NGUIScreen_GameHud>(cam, "gameHUD");
		W(s, "scoreLabel", W(s, "scoreBGParent"));
		GameObject mult = W(s, "multiplierRoot");
		W(s, "multiplierBG", mult);
		W(s, "multiplierLabel", mult);
		// Combo pip template under the grid (the HUD detaches it and fills the grid with copies). Its
		// "Activate" / "Filled" children get an "OnClick" message, which lights / clears the pip.
		GameObject pip = W(s, "multiplierPipPrefab", W(s, "multiplierPipGrid", mult), "pip");
		Child<UISprite>(pip, "ActiveVisual");
		Child<UISprite>(pip, "UnactiveVisual");
		UIEventListener.Get(Child(pip, "Activate")).onClick = go => go.transform.parent.Find("ActiveVisual").gameObject.SetActive(true);
		UIEventListener.Get(Child(pip, "Filled")).onClick = go => go.transform.parent.Find("ActiveVisual").gameObject.SetActive(false);

		W(s, "messageLabel", W(s, "hudMsgAnim", W(s, "hudMsgObj")));
		s.hudMsgObj.SetActive(false);
		for (int i = 0; i < 3; i++)
		{
			GameObject holder = Child(s.gameObject, "pickupSlot" + i);
			s.pickupSlots[i] = new NGUIScreen_GameHud.PickupHudObject { holder = holder, model = Child(holder, "model"), counterLabel = Child<UILabel>(holder, "counterLabel") };
			holder = Child(s.gameObject, "hudAbilitySlot" + i);
			s.abilitySlots[i] = new NGUIScreen_GameHud.AbilityHudObject { holder = holder, icon = Child<UISprite>(holder, "icon") };
		}

		// Pause menu, shown by the Pause_Activate / Pause_Deactivate code events.
		GameObject pause = Child(s.gameObject, "pauseMenu");
		pause.SetActive(false);
		Btn(W(s, "resumeButton", pause), "Resume");
		W(s, "cameraModeLabel", Btn(W(s, "cameraToggleButton", pause), "Camera"));
		Btn(W(s, "mainMenuButton", pause), "Main Menu");
		mgr.codeEvents.Add(new NGUIManager.CodeEvent { name = "Pause_Activate", activate = new[] { pause } });
		mgr.codeEvents.Add(new NGUIManager.CodeEvent { name = "Pause_Deactivate", deactivate = new[] { pause } });

		Btn(W(s, "pauseButton"), "Pause");
		Btn(W(s, "jumpButton"), "Jump").SetActive(false);	// touch platforms only
		UIEventListener.Get(W(s, "extraScoreTemplate"));	// receives the "OnClick" of its tween
		AutoWire(s);
		return s;
	}

	//
	// Helpers
	//

	// A screen object under the camera, inactive before its component is added, so no OnEnable runs
	// until the game shows it.
	static T NewScreen<T>(GameObject cam, string name) where T : Component
	{
		GameObject go = Child(cam, name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// A child of parent (default: c's object) named name (default: the field's name) that fills field
	// of c: the object itself, its Transform, or a new component of the field's type.
	static GameObject W(Component c, string field, GameObject parent = null, string name = null)
	{
		GameObject go = Child(parent ?? c.gameObject, name ?? field);
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		f.SetValue(c, Part(go, f.FieldType));
		return go;
	}

	// Makes go clickable with a UILabel child "label" showing text.
	static GameObject Btn(GameObject go, string text)
	{
		go.AddComponent<BoxCollider>();
		Child<UILabel>(go, "label").text = text;
		return go;
	}

	static UILabel LabelOf(GameObject button)
	{
		return button.transform.Find("label").GetComponent<UILabel>();
	}

	// A back button, its label localised: a click leaves the screen; with escape, the Escape key clicks it.
	static void BackButton(GameObject go, NGUIScreen_Base screen, bool escape = true)
	{
		Btn(go, "");
		LabelOf(go).gameObject.AddComponent<Localizer>().key = "InputName_MenuBack";
		if (escape)
			go.AddComponent<NGUI_SpecialKeyBinding>();
		OnClick(go, screen, "OnScreenExit");
	}

	// A list row template, kept under the inactive Prefabs holder, with a UILabel child per name.
	GameObject Row(string name, params string[] labels)
	{
		GameObject row = Child(Prefabs, name);
		row.AddComponent<BoxCollider>();
		row.AddComponent<UIKeyNavigation>();
		foreach (string l in labels)
			Child<UILabel>(row, l);
		return row;
	}

	// Makes go a list: a vertical UIGrid and an NGUI_ListPopulator that copies prefab.
	static NGUI_ListPopulator ListOf(GameObject go, GameObject prefab)
	{
		if (go.GetComponent<UIGrid>() == null)
			go.AddComponent<UIGrid>().arrangement = UIGrid.Arrangement.Vertical;
		NGUI_ListPopulator list = go.GetComponent<NGUI_ListPopulator>() ?? go.AddComponent<NGUI_ListPopulator>();
		list.prefabItem = prefab;
		return list;
	}

	static NGUI_ListPopulator.ListItemLookup Lookup(string key, string childName)
	{
		return new NGUI_ListPopulator.ListItemLookup { key = key, childName = childName };
	}

	// Wires a click on btn to target's method (public or not, with a GameObject argument or none), as the
	// inspector would: on the UIButton's onClick if btn has one, else through UIEventListener. The
	// listener's delegate is copied with a row template, so each row passes itself.
	static void OnClick(GameObject btn, Component target, string method)
	{
		MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		Action<GameObject> call;
		if (m.GetParameters().Length == 1)
			call = (Action<GameObject>)m.CreateDelegate(typeof(Action<GameObject>), target);
		else
		{
			Action a = (Action)m.CreateDelegate(typeof(Action), target);
			call = go => a();
		}
		UIButton button = btn.GetComponent<UIButton>();
		if (button != null)
			button.onClick.Add(new EventDelegate(() => call(UIButton.current.gameObject)));
		else
			UIEventListener.Get(btn).onClick += go => call(go);
	}
}
