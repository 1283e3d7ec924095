using System;
using System.Xml.Serialization;
using UnityEngine;

// A child of a compound object definition: another definition (by id) at a local transform.
[Serializable]
public class SpawnObjectChild {
	public string id;
	public Vector3Serialized localPosition = new Vector3Serialized();
	public Vector3Serialized localRotation = new Vector3Serialized();
	public Vector3Serialized localScale = new Vector3Serialized { x = 1f, y = 1f, z = 1f };
	public float eventDelay;

	// Resolved when the parent's prefab is built.
	[XmlIgnore]
	public SpawnObjectInfo childLink;
	[XmlIgnore]
	public GameObject localPrefabInstance;
}
