using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Base of every game event. Events are saved polymorphically in the world XML (the subclasses are
/// registered through GameEventsCollection.allEventTypes) and run as coroutines on a source object.
/// </summary>
[Serializable]
public class GameEventBase
{
	[XmlAttribute("eventID")]
	public string eventID = "";

	public virtual IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		yield break;
	}

	public virtual bool MeetsRequirements()
	{
		return true;
	}

	// Resolves a link; NamedObject finds the object named name + contextID (see GE_Spawn naming).
	public static GameObject FindObjectFromLink(GameObjectLink link, GameObject source, int contextID)
	{
		switch (link.type)
		{
			case GameObjectType.EventSource:
				return source;
			case GameObjectType.MainCamera:
				return Camera.main ? Camera.main.gameObject : null;
			case GameObjectType.Player:
				Player p = GameState.Instance().mPlayer;
				return p ? p.gameObject : null;
			case GameObjectType.NamedObject:
				return GameObject.Find(link.optionalObjectName + contextID);
		}
		return null;
	}

	// The player's x one frame ahead. With no player the result is far ahead of everything, so
	// distance based waits and repeats end instead of waiting forever.
	public float PredictPlayerPostion(Player p)
	{
		if (!p)
		{
			return float.MaxValue;
		}
		return p.transform.position.x + p.MeasuredVelocity().x * Time.deltaTime;
	}

	public virtual void OnGUI()
	{
		GUI.color = GetHeaderColorTint();
		GameEventEditor.DrawHeaderTitle(GetHeaderTitle());
		GUI.color = Color.white;
		GameEventEditor.DoGUIString("Event ID:", ref eventID);
	}

	public virtual void OnGUI_Selected()
	{
	}

	public virtual List<GameEventBase> GetChildrenEvents()
	{
		return null;
	}

	public virtual int NumChildren()
	{
		return 0;
	}

	public virtual GameEventBase FindDirectChild(string childID)
	{
		return null;
	}

	public virtual string GetInlineTitle()
	{
		if (eventID.Length <= 0)
		{
			return GetType().ToString();
		}
		return eventID + " (" + GetType() + ")";
	}

	public virtual string GetHeaderTitle()
	{
		if (eventID.Length <= 0)
		{
			return GetType().ToString();
		}
		return eventID + "\n" + GetType();
	}

	public virtual Color GetHeaderColorTint()
	{
		return Color.white;
	}

	public virtual void AddChild(Type type)
	{
	}

	public virtual GameEventBase GetSelectedChild()
	{
		return null;
	}

	public virtual bool SetSelectedChild(int child)
	{
		return false;
	}

	public override string ToString()
	{
		return GetType() + ": " + eventID;
	}
}
