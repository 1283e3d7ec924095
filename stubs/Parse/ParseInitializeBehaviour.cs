// Stand-in for the Parse SDK and its server: the component that holds the app's keys (nothing to connect to here).
namespace Parse
{
	public class ParseInitializeBehaviour : UnityEngine.MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;
	}
}
