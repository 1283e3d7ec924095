/// <summary>
/// A legacy IMGUI button definition, looked up by id through ButtonCollection.
/// </summary>
[System.Serializable]
public class ButtonInfo
{
	public string mID;
}
