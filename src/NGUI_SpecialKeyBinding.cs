using UnityEngine;

// Clicks this object's button when its key goes down (Escape for a back button), while enabled.
public class NGUI_SpecialKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.Escape;

	void Update()
	{
		if (Input.GetKeyDown(keyCode))
		{
			UICamera.Click(gameObject);
		}
	}
}
