using UnityEngine;

// Clicks this object's button when its key goes down (Escape for a back button), while enabled and
// while its screen is the top-most one.
public class NGUI_SpecialKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.Escape;

	void Update()
	{
		if (Input.GetKeyDown(keyCode) && GetComponentInParent<NGUIScreen_Base>() == NGUIManager.TopMostScreen())
		{
			UICamera.Click(gameObject);
		}
	}
}
