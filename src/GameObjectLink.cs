using System;
using System.Xml.Serialization;

// A reference to an object an event acts on, resolved by GameEventBase.FindObjectFromLink.
[Serializable]
public class GameObjectLink
{
	[XmlAttribute("type")]
	public GameObjectType type;

	[XmlAttribute("optionalObjectName")]
	public string optionalObjectName = "";

	public GameObjectLink()
	{
	}

	public GameObjectLink(GameObjectType type, string optionalObjectName)
	{
		this.type = type;
		this.optionalObjectName = optionalObjectName;
	}

	public override string ToString()
	{
		return type == GameObjectType.NamedObject ? type + "[" + optionalObjectName + "]" : type.ToString();
	}
}
