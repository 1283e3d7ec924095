using System;
using UnityEngine;
using System.Xml.Serialization;

// Mappings from an id to some asset (like a prefab or audio clip)
[System.Serializable]
public class MaterialRef
{
	public MaterialRef()
	{ 
		id = string.Empty;
		material = null;
	}

	public MaterialRef(string ID, Material mat)
	{
		id = ID;
		material = mat;
	}

	public String id;
	[System.NonSerialized, System.Xml.Serialization.XmlIgnore]
	public Material material = null;
};


[System.Serializable]
public class MaterialRefSerialized
{
	public String id;
	public Material material = null;
	public String mainTextureID;
}
