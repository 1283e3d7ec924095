using UnityEngine;

// The ship's flat shadow on the ground plane: a child object kept under the ship at ground level.
public class PlaneShadow : MonoBehaviour
{
	public bool IsSetup { get; private set; }
	Transform mShadow;
	Renderer mRenderer;

	void Start()
	{
		GameObject go = new GameObject("PlaneShadow");
		mShadow = go.transform;
		mShadow.parent = transform;
		mRenderer = go.AddComponent<MeshRenderer>();
		IsSetup = true;
	}

	void LateUpdate()
	{
		Vector3 p = transform.position;
		mShadow.position = new Vector3(p.x, 0f, p.z);
	}

	public void SetEnabled(bool visible)
	{
		mRenderer.enabled = visible;
	}
}
