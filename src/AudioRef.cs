using System;
using UnityEngine;

// Mappings from an id to some asset (like a prefab or audio clip)
[System.Serializable]
public class AudioRef
{
	public String id;
	public AudioClip audioClip;
};
