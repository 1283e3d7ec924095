using UnityEngine;

public class HintManager : MonoBehaviour
{
  // Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	
	public static void TryHint(HintType type)
	{		
		string message = null;
		switch(type)
		{
			case HintType.Steer:
				message = "Left/Right To Steer";
				break;
			case HintType.Jump:
				message = StringManager.GetString("Gameplay_Hint_Jump",true);
				break;
			case HintType.AvoidClouds:
				message = "Avoid The Shadows!";
				break;
		}
		
		// Hint types with no case here leave message null, so no message is shown.
		if (message != null)
		{
			float showTime = 3f;
			GameState.Instance().mPlayer.SetPlayerMessage(message,showTime,0,false);
		}
	}
}
