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
		string key = null;
		switch(type)
		{
			case HintType.Steer:
				key = "Left/Right To Steer";
				break;
			case HintType.Jump:
				key = StringManager.GetString("Gameplay_Hint_Jump",true);
				break;
			case HintType.AvoidClouds:
				key = "Avoid The Shadows!";
				break;
		}
		
		// Hint types with no case here leave key null, so no message is shown.
		if (key != null)
		{
			float showTime = 3f;
			GameState.Instance().mPlayer.SetPlayerMessage(key,showTime,0,false);
		}
	}
}
