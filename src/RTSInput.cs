using UnityEngine;

// The game's input layer over cInput: default bindings, the controller profile and the [BTN_*] strings.
public static class RTSInput
{
	const string PROFILE_PREF = "controller_profile";

	// Every action the game reads; UpdateUIControllerStrings fills "[BTN_<action>]" for each.
	static readonly string[] actions = {
		"Action", "MenuAction", "MenuBack", "Left", "Right", "Up", "Down", "Pause",
		"MenuPageLeft", "MenuPageRight", "Screenshot", "CameraToggle", "VRCamReset", "ZoomIn", "ZoomOut" };

	static ControllerProfile currentProfile;
	static string lastJoystickName;

	// Defines the actions with their default keys (saved rebindings win) and the axes.
	public static void InitializeInput()
	{
		cInput.SetKey("Action", "Space");
		cInput.SetKey("MenuAction", "Return", "KeypadEnter");
		cInput.SetKey("MenuBack", "Escape", "Backspace");
		cInput.SetKey("Left", "LeftArrow", "A");
		cInput.SetKey("Right", "RightArrow", "D");
		cInput.SetKey("Up", "UpArrow", "W");
		cInput.SetKey("Down", "DownArrow", "S");
		cInput.SetKey("Pause", "Escape", "Pause");
		cInput.SetKey("MenuPageLeft", "PageUp");
		cInput.SetKey("MenuPageRight", "PageDown");
		cInput.SetKey("Screenshot", "F12");
		cInput.SetKey("CameraToggle", "C");
		cInput.SetKey("VRCamReset", "F8");
		cInput.SetKey("ZoomIn", "KeypadPlus", "Equals");
		cInput.SetKey("ZoomOut", "KeypadMinus", "Minus");

		cInput.SetAxis("Horiz", "Left", "Right");
		cInput.SetAxis("Vert", "Down", "Up");
		cInput.SetAxis("MouseZoom", "ZoomOut", "ZoomIn");

		SetControllerProfile(PlayerPrefs.GetString(PROFILE_PREF, ""), false);
	}

	public static float GetAxis(string axis)
	{
		return cInput.GetAxis(axis);
	}

	// Restores the default keys; resetProfile also goes back to the first profile.
	public static void ResetAllInputs(bool resetProfile)
	{
		cInput.ResetInputs();
		if (resetProfile)
		{
			SetControllerProfile(ControllerProfiles.GetAllProfileIDs()[0], true);
		}
		UpdateUIControllerStrings();
	}

	public static ControllerProfile CurrentProfile()
	{
		return currentProfile;
	}

	public static string CurrentProfileID()
	{
		return currentProfile.id;
	}

	// save keeps the choice for the next start.
	public static void SetControllerProfile(string id, bool save)
	{
		currentProfile = ControllerProfiles.GetProfile(id);
		if (save)
		{
			PlayerPrefs.SetString(PROFILE_PREF, currentProfile.id);
		}
	}

	// Points every [BTN_<action>] tag in the string table at the action's primary binding.
	public static void UpdateUIControllerStrings()
	{
		foreach (string action in actions)
		{
			StringManager.SetReplacement("[BTN_" + action + "]", ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText(action, 1), false));
		}
		StringManager.ProcessStringReplacements();
	}

	// Refreshes the button strings when the detected controller changes.
	public static void TestForNewController()
	{
		string joystick = ControllerProfiles.GetPlayerJoystickName();
		if (joystick == lastJoystickName) return;
		lastJoystickName = joystick;
		Debug.Log("Controller detected: " + joystick);
		UpdateUIControllerStrings();
	}

	public static void TestHotPlug()
	{
		TestForNewController();
	}
}
