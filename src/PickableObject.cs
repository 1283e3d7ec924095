using UnityEngine;

// An entry of a world-editor icon picker.
public class PickableObject {
	public string id;
	public Texture tex;

	public PickableObject(string id, Texture tex) {
		this.id = id;
		this.tex = tex;
	}
}
