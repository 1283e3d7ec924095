using System;
using UnityEngine;

// Mappings from an id to some asset (like a prefab or audio clip)
[System.Serializable]
public class SpawnableRef
{
	public string id;
	public GameObject prefab;
}
