[System.Serializable]
public class ButtonCollection
{
	public ButtonInfo[] mButtons = new ButtonInfo[0];

	// Null for an unknown id.
	public ButtonInfo FindButton(string id)
	{
		foreach (ButtonInfo b in mButtons) {
			if (b.mID == id) return b;
		}
		return null;
	}
}
