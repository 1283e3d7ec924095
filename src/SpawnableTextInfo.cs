/*
 * Adds title and subtitle text to a spawnable's serialized info, stored as XML attributes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class SpawnableTextInfo : SpawnObjectSerializedInfo
{
	[XmlAttribute("titleText")]
	public string titleText = "HEADER TEXT";

	[XmlAttribute("subtitleText")]
	public string subtitleText = string.Empty;
}
