using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// Everything a world file holds (saved inside WorldSaveData), plus the object templates built
// from it at load time.
[Serializable]
public class WorldDefinition {
	public const int WORLD_FILE_VERSION = 1;

	public string worldName = "New World";
	public string worldDescription = string.Empty;
	public string worldAuthor = string.Empty;
	public int worldDefVersion;
	public string communitySharedID = string.Empty;
	public int worldCommunityVersion;

	public ColorSerialized ambientLightColorDefault = new ColorSerialized(127, 127, 127, 255);
	public float sunLightDefaultIntensity = 1f;
	public float sunBeginRotation;
	public float sunRotationAroundUp;
	public float sunRotationRate = 1f;
	// Region length in pattern rows; -1 = one endless region.
	public int stageLengthOverride = -1;
	public bool skipIntro;

	public List<SkyColorMoment> skyColors = new List<SkyColorMoment>();
	public MaterialRef skyMaterial = new MaterialRef();
	public MaterialRef groundMaterial = new MaterialRef();

	public PlayerDefinition playerDef = new PlayerDefinition();

	public bool spawnClouds = true;
	public bool alwaysSpawnClouds;
	public float cloudDensity = 0.5f;
	public bool showHorizon = true;
	public bool showGround = true;
	public bool groundIsWater;
	public bool ignoreShadows;
	public bool overrideMusic;
	public string overrideMusicId = string.Empty;

	public List<SpawnObjectInfo> ObjectDefinitions = new List<SpawnObjectInfo>();
	public SpawnPatternCollection patterns = new SpawnPatternCollection();
	public GameEventsCollection gameEvents = new GameEventsCollection();

	[XmlIgnore]
	public bool fullyLoaded;

	// Templates live under one inactive object: they never take part in the scene, while their
	// copies (Instantiate makes them without a parent) come out active.
	static GameObject templateRoot;

	static Transform TemplateRoot() {
		if (!templateRoot) {
			templateRoot = new GameObject("SpawnTemplates");
			templateRoot.SetActive(false);
		}
		return templateRoot.transform;
	}

	/// <summary>
	/// (Re)builds info.prefab: a copy of the library primitive with the definition's rotation,
	/// scale, material and collision setting, a copy of each child definition at its local
	/// transform, and a SpawnObjectScriptBase on the root. Returns null (and leaves prefab null)
	/// when the primitive id is not in the asset library. index is the definition's index, or -1.
	/// </summary>
	public GameObject ConstructSpawnObjectPrefab(SpawnObjectInfo info, int index = -1, bool editorMode = false) {
		if (info.prefab) {
			UnityEngine.Object.Destroy(info.prefab);
		}
		info.prefab = null;
		info.bFullyConstructed = false;

		GameEventAssetLibrary lib = GameState.Instance().mAssetLibrary;
		GameObject primitive = lib.FindGameObject(info.primitiveID);
		if (!primitive) {
			return null;
		}

		GameObject root = (GameObject)UnityEngine.Object.Instantiate(primitive, TemplateRoot());
		root.SetActive(true);
		root.name = info.id;
		Transform t = root.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.Euler(info.rotation.ToVector());
		t.localScale = Vector3.Scale(primitive.transform.localScale, info.scale.ToVector());
		// Set before the children are built, so a definition that (indirectly) contains itself
		// copies this partial template instead of recursing forever.
		info.prefab = root;

		Material mat = lib.FindMaterial(info.material.id);
		if (mat) {
			SetMaterial(root, mat);
		}
		if (info.noCollision) {
			foreach (Collider c in root.GetComponentsInChildren<Collider>(true)) {
				c.enabled = false;
			}
		}

		SpawnObjectScriptBase script = root.GetComponent<SpawnObjectScriptBase>();
		if (!script) {
			script = root.AddComponent<SpawnObjectScriptBase>();
		}
		script.childSpawnables.Clear();

		bool dynamic = !string.IsNullOrEmpty(info.GameEventName);
		foreach (SpawnObjectChild child in info.childrenSpawnInfos) {
			SpawnObjectInfo link;
			int linkIdx;
			SpawnObjectScriptBase childScript = null;
			child.childLink = null;
			child.localPrefabInstance = null;
			if (GetSpawnObjectInfo(child.id, out link, out linkIdx)) {
				if (!link.prefab) {
					ConstructSpawnObjectPrefab(link, linkIdx, editorMode);
				}
				if (link.prefab) {
					GameObject go = (GameObject)UnityEngine.Object.Instantiate(link.prefab, t);
					Transform ct = go.transform;
					Quaternion q = Quaternion.Euler(child.localRotation.ToVector());
					Vector3 s = child.localScale.ToVector();
					// The child definition is placed as it would be on its own, in the child's
					// local frame: its offset, rotation and scale follow the local transform.
					ct.localPosition = child.localPosition.ToVector() + q * Vector3.Scale(s, link.offset.ToVector());
					ct.localRotation = q * ct.localRotation;
					ct.localScale = Vector3.Scale(s, ct.localScale);
					go.SetActive(true);
					child.childLink = link;
					child.localPrefabInstance = go;
					childScript = go.GetComponent<SpawnObjectScriptBase>();
					dynamic |= link.isDynamic;
				}
			}
			// Added even when missing, to stay paired by index with childrenSpawnInfos.
			script.childSpawnables.Add(childScript);
		}

		if (mat && info.mMaterialOverrideChildren) {
			SetMaterial(root, mat);
		}

		script.classIdx = index;
		script.SetupSpawnable();
		// One unit of pattern complexity per renderer (roughly one draw call each).
		info.complexity = script.childRenderers.Length;
		info.isDynamic = dynamic;
		script.complexity = info.complexity;
		script.bIsDynamic = dynamic;
		info.bFullyConstructed = true;
		return root;
	}

	static void SetMaterial(GameObject root, Material mat) {
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true)) {
			r.sharedMaterial = mat;
		}
	}

	/// <summary>
	/// Meant to merge the static meshes under root into one. The stand-in world has no mesh data to
	/// merge, so the copies stay as they are under root, which already is a single template; this
	/// always succeeds.
	/// </summary>
	public static bool CombineObjectMeshes(GameObject root, SpawnObjectInfo info) {
		return true;
	}

	public bool GetSpawnObjectInfo(string id, out SpawnObjectInfo info, out int index) {
		index = GetSpawnObjectIndex(id);
		info = index >= 0 ? ObjectDefinitions[index] : null;
		return index >= 0;
	}

	public int GetSpawnObjectIndex(string id) {
		for (int i = 0; i < ObjectDefinitions.Count; i++) {
			if (ObjectDefinitions[i].id == id) {
				return i;
			}
		}
		return -1;
	}

	// Destroys the templates built for this world.
	public void Cleanup() {
		foreach (SpawnObjectInfo info in ObjectDefinitions) {
			if (info.prefab) {
				UnityEngine.Object.Destroy(info.prefab);
			}
			info.prefab = null;
		}
	}
}
