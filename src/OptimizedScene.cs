using UnityEngine;

// Lives in a world's additively loaded scene: the pre-built templates, spawnablePrefabs[i] for
// ObjectDefinitions[i].
public class OptimizedScene : MonoBehaviour {
	public GameObject[] spawnablePrefabs;
}
