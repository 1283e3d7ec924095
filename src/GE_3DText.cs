/*
 * Game event that asks the current player to show two sky messages, the main text and then the
 * subtext, at the source object's world position. Each message is reparented to the source object.
 * If there is no source object, Execute logs and stops; if there is no player, nothing is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Creates 3D text with a subtext at the target object's position
/// </summary>
[System.Serializable]
public class GE_3DText : GameEventBase
{
	// Xml Attributes
	[System.Xml.Serialization.XmlAttribute("text")] 
	public string text = string.Empty;
	[System.Xml.Serialization.XmlAttribute("subtext")]
	public string subtext = string.Empty;

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		UnityEngine.GameObject sourceObj = source.gameObject;
        if (!sourceObj)
        {
			UnityEngine.Debug.Log("Couldn't spawn 3D Text in game event because there was no source object.");
            yield break;
        }
		GameState gs = GameState.Instance();
		Player p = gs.mPlayer;

		Vector3 position = sourceObj.transform.position;

		if (p)
		{
			// main text
			const float skyDuration = -1.0f;
			// Both messages get the same duration, timing and position arguments, so the subtext
			// is placed on the same spot as the main text.
			GameObject theText = p.AddSkyMessage(text, skyDuration, 0.0f, 1.0f, position);
			if (theText)
            {
                // Reparenting keeps the message moving with the source object. A null result from
                // AddSkyMessage is skipped instead of being parented.
                theText.transform.parent = sourceObj.transform;
            }

			// subtext text
			GameObject theSubText = p.AddSkyMessage(subtext, skyDuration, 0.0f, 1.0f, position);
			if (theSubText)
            {
                theSubText.transform.parent = sourceObj.transform;
            }
        }
		yield break;
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Text Parameters");
		GameEventEditor.DoGUIString("Text:", ref text, 150);
		GameEventEditor.DoGUIString("Subtext:", ref subtext, 150);
	}
}
