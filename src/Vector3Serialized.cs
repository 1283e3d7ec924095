using System;
using UnityEngine;

// XML-friendly vector. A class: the event editor keys its edit cache by the instance.
[Serializable]
public class Vector3Serialized {
	public float x;
	public float y;
	public float z;

	public Vector3 ToVector() {
		return new Vector3(x, y, z);
	}
}
