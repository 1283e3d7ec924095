using UnityEngine;

// The assets world files refer to by id: object primitives, materials, sound and music.
public class GameEventAssetLibrary : MonoBehaviour {
	public SpawnableRef[] mSpawnables = new SpawnableRef[0];
	public MaterialRefSerialized[] mMaterials = new MaterialRefSerialized[0];
	public AudioRef[] mAudioClips = new AudioRef[0];
	public AudioRef[] mMusicClips = new AudioRef[0];

	// The lookups return null for an unknown id.
	public GameObject FindGameObject(string id) {
		foreach (SpawnableRef s in mSpawnables) {
			if (s.id == id) {
				return s.prefab;
			}
		}
		return null;
	}

	public MaterialRefSerialized FindMaterialRef(string id) {
		foreach (MaterialRefSerialized m in mMaterials) {
			if (m.id == id) {
				return m;
			}
		}
		return null;
	}

	public Material FindMaterial(string id) {
		MaterialRefSerialized m = FindMaterialRef(id);
		return m != null ? m.material : null;
	}

	public AudioClip FindAudioClip(string id) {
		foreach (AudioRef a in mAudioClips) {
			if (a.id == id) {
				return a.audioClip;
			}
		}
		return null;
	}
}
