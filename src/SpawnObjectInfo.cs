using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// An object definition of a world: a library primitive with material, transform, event and
// children. The built template is kept in prefab.
[Serializable]
[XmlInclude(typeof(SpawnableTextInfo))]
public class SpawnObjectInfo {
	public string id;
	// Death message ("epitaph") when the ship crashes into this object.
	public string name;
	public string primitiveID;
	public SpawnObjectSerializedInfo primitiveData;
	public MaterialRef material = new MaterialRef();
	public bool mMaterialOverrideChildren;
	public bool noCollision;
	public string GameEventName = string.Empty;

	// Offset is added to the spawn position by whoever places the object; rotation and scale are
	// built into the template.
	public Vector3Serialized offset = new Vector3Serialized();
	public Vector3Serialized rotation = new Vector3Serialized();
	public Vector3Serialized scale = new Vector3Serialized { x = 1f, y = 1f, z = 1f };

	public List<SpawnObjectChild> childrenSpawnInfos = new List<SpawnObjectChild>();

	public float complexity;
	public bool combineChildren;
	public bool isDynamic;
	[XmlIgnore]
	public bool bFullyConstructed;

	[XmlIgnore]
	public GameObject prefab;
}
