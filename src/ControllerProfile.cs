using System.Collections.Generic;

// One controller layout: its id, its name on the Options screen and the text shown for its bindings.
public class ControllerProfile
{
	public string id;
	public string humanReadableName;
	public Dictionary<string, string> bindingLabels;

	public ControllerProfile(string id, string humanReadableName, Dictionary<string, string> bindingLabels)
	{
		this.id = id;
		this.humanReadableName = humanReadableName;
		this.bindingLabels = bindingLabels;
	}
}
