using System.Collections.Generic;

// The table of controller profiles behind the Options input page. Only the keyboard is supported.
public static class ControllerProfiles
{
	static readonly ControllerProfile[] allProfiles = {
		new ControllerProfile("keyboard", "Keyboard", new Dictionary<string, string> {
			{ "LeftArrow", "Left" }, { "RightArrow", "Right" }, { "UpArrow", "Up" }, { "DownArrow", "Down" },
			{ "Return", "Enter" }, { "KeypadEnter", "Num Enter" }, { "Escape", "Esc" }, { "PageUp", "Page Up" }, { "PageDown", "Page Down" },
			{ "KeypadPlus", "Num +" }, { "KeypadMinus", "Num -" }, { "Equals", "=" }, { "Minus", "-" },
			{ "Mouse0", "Left Click" }, { "Mouse1", "Right Click" }, { "Mouse2", "Middle Click" } })
	};

	public static string[] GetAllProfileHumanReadableNames()
	{
		return System.Array.ConvertAll(allProfiles, p => p.humanReadableName);
	}

	public static string[] GetAllProfileIDs()
	{
		return System.Array.ConvertAll(allProfiles, p => p.id);
	}

	// The profile with this id; the first one when the id is unknown.
	public static ControllerProfile GetProfile(string id)
	{
		foreach (ControllerProfile p in allProfiles)
		{
			if (p.id == id) return p;
		}
		return allProfiles[0];
	}

	// The first joystick's name; "None" when there is none.
	public static string GetPlayerJoystickName()
	{
		string[] names = UnityEngine.Input.GetJoystickNames();
		return names.Length > 0 ? names[0] : "None";
	}

	// The text shown for a binding (a cInput key name). An unbound key ("None") shows as "None", or
	// as nothing when blankIfUnbound is set (the secondary column).
	public static string GetUIImageForProfile(ControllerProfile profile, string binding, bool blankIfUnbound)
	{
		if (binding == "None") return blankIfUnbound ? "" : "None";
		string label;
		return profile.bindingLabels.TryGetValue(binding, out label) ? label : binding;
	}
}
