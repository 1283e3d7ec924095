// A score marker placed in the world; onPass runs when the ship passes it.
public class FloatingScoreData {
	public string displayText;
	public long score;
	public bool isLocalUser;
	public bool daily;
	public System.Action onPass;
}
