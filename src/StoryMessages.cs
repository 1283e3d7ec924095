using UnityEngine;

public class StoryMessages : MonoBehaviour {

	//stories for use by other level-specific defined conditions
	public string [] BuiltInMessages ;

	void Start () {
	
	}

	void Update () {
	
	}

	//return a random, localized message from the built-in messages.
	public string GetRandomMessage() {
		return StringManager.GetString( BuiltInMessages[ Random.Range(0, BuiltInMessages.Length) ], true); //Don't really Need a default here: Builtinmessages defined in the editor
	}
}
