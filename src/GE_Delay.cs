/*
 * Game event whose coroutine only waits, ending when the chosen condition is met. Seconds waits
 * delayTime seconds. PlayerDistance_X_LessThan waits until the source's x position is less than
 * delayTime ahead of the predicted player x. PlayerTimeToPass_LessThan waits until that same gap,
 * divided by the player's current maximum speed, falls below delayTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GE_Delay : GameEventBase
{
	public enum DelayType
	{
		Seconds,
		PlayerDistance_X_LessThan,
		PlayerTimeToPass_LessThan,
	};
	// Xml Attributes
	[System.Xml.Serialization.XmlAttribute("delayTime")]
	public float delayTime;
	[System.Xml.Serialization.XmlAttribute("delayType")]
	public DelayType delayType;
	
	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
		float delay = delayTime;
		Player p = GameState.Instance().mPlayer;
		var t = source.myTransform;
		
		switch (delayType)
		{
			case DelayType.Seconds:
				{
					yield return new WaitForSeconds(delay);
				}
				break;
			case DelayType.PlayerDistance_X_LessThan:
				{
					while (t.position.x - PredictPlayerPostion(p) >= delay)
					{
						yield return null;
					}
				}
				break;
			case DelayType.PlayerTimeToPass_LessThan:
				{
					while (p)
					{
						float predictedPlayerPosition = PredictPlayerPostion(p);
						float distToPlayer = t.position.x - predictedPlayerPosition;
						float vel = p.CurrentMaxSpeed();
						// Speeds of 0.01 or less never end the wait, which also avoids dividing by
						// zero. For example, a gap of 20 at speed 10 gives 2, which ends a delay
						// of 3. The loop also ends once the player object is gone.
						if (((vel > 0.01f) && ((distToPlayer / vel) < delay)))
						{
							break;
						}
						yield return null;
					}
				}
				break;
		}
	}

	public override void OnGUI()
	{
		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Delay Parameters");
		// The enum is edited through its int value and then cast back.
		int delayTypeRaw = (int)delayType;
		GameEventEditor.DoGUIEnum("Delay Type:", ref delayTypeRaw, typeof(DelayType));
		delayType = (DelayType)delayTypeRaw;

		string delayLabel = string.Empty;
		switch (delayType)
		{
			case DelayType.Seconds:
				{
					delayLabel = "Delay Time(Seconds):";
				} 
				break;
			case DelayType.PlayerDistance_X_LessThan:
				{
					delayLabel = "Player Distance Less Than:";
				}
				break;
			case DelayType.PlayerTimeToPass_LessThan:
				{
					delayLabel = "Player Time To Impact:";
				}
				break;
		}

		GameEventEditor.DoGUIFloat(delayLabel, ref delayTime, this);
	}
}
