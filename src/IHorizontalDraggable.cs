using UnityEngine;

// A carousel that follows a horizontal drag offset.
public interface IHorizontalDraggable {
	void UpdateOffset(Vector3 offset);
}
