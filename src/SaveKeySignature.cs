using UnityEngine;
using System;
using System.Xml.Serialization;
using Ionic.Zlib;
using Parse;

[Serializable]
public class SaveKeySignature
{
	public string key;
	public SaveKeyType type;
	public object defaultVal = null;
	public SaveUpdateType updateType;

	/// <summary>
	/// The stored default wins whenever it is set; otherwise Float, Int, Long and String get a zero
	/// or empty value and any other type gets null.
	/// </summary>
	public object GetDefault()
	{
		// basicly decided we only generate defaults for types: int, long, string, and float
		if( defaultVal != null )
			return defaultVal;

		switch( type )
		{
		default:
			return null;
		case SaveKeyType.Float:
			return 0.0f;
		case SaveKeyType.Int:
			return 0;
		case SaveKeyType.Long:
			return (long)0;
		case SaveKeyType.String:
			return string.Empty;
		}
	}
}
