/*
 * Game event that shakes the camera, with the shake weakened by the source object's distance from
 * the player. Execute waits one frame and measures that distance. It maps the distance to a power
 * scale between the full-power radius and the maximum range. If the scale is above zero, it passes
 * the scaled movement extents, rotation extents and initial distance to the CameraShake utility,
 * together with the unscaled shake count, speed and decay. OnGUI edits these same fields.
 */
using ThinksquirrelSoftware.Utilities;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GE_CameraShake : GameEventBase
{
	public GE_CameraShake() : base() { }


	[System.Xml.Serialization.XmlAttribute("numShakes")]
	public int numShakes = 1;

	public Vector3Serialized positionExtents = new Vector3Serialized();
	public Vector3Serialized rotationExtents = new Vector3Serialized();
	[System.Xml.Serialization.XmlAttribute("speed")]
	public float speed = 1.0f;
	[System.Xml.Serialization.XmlAttribute("decay")]
	public float decay = 0.5f;
	[System.Xml.Serialization.XmlAttribute("initialDistance")]
	public float initialDistance = 0.0f;
	[System.Xml.Serialization.XmlAttribute("shake_range_min")]
	public float rangeMin = 50.0f;
	[System.Xml.Serialization.XmlAttribute("shake_range_max")]
	public float rangeMax = 150.0f;

	public override void OnGUI()
	{
		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("EVENT PARAMETERS");
		GameEventEditor.DoGUIFloat("full power radius:", ref rangeMin, this);
		GameEventEditor.DoGUIFloat("maximum range:", ref rangeMax, this);
		GameEventEditor.DoGUIInt("Number of shakes", ref numShakes, this);
		GameEventEditor.DoGUIVector("Shake Movement Extents", ref positionExtents);
		GameEventEditor.DoGUIFloat("Initial Shake Distance (applies to Movement):", ref initialDistance, this);
		GameEventEditor.DoGUIVector("Shake Rotation Extents", ref rotationExtents);
		GameEventEditor.DoGUIFloat("Speed Multiplier", ref speed, this);
		GameEventEditor.DoGUIFloat("Decay (0-1, larger values decay faster):", ref decay, this);
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		yield return null;
		
		GameObject sourceObject = source.gameObject;
		Player p = GameState.Instance().mPlayer;
		
		float distToPlayer = 0.0f;
		if (p)
		{
			// With no player the distance stays 0, which falls inside the full-power radius with
			// the default ranges.
			distToPlayer = (sourceObject.transform.position - p.transform.position).magnitude;
		}

		float powerScale = 1.0f;
		// The scale is only computed when the range is non-empty; otherwise full power applies.
		// Mathf.Lerp clamps t to 0–1. With the defaults 50 and 150, a distance of 100 gives t 0.5
		// and scale 0.5, a distance of 30 gives scale 1, and a distance of 200 gives scale 0,
		// which skips the shake.
		if (rangeMin < rangeMax)
            powerScale = Mathf.Lerp(1.0f, 0.0f, (distToPlayer - rangeMin) / (rangeMax - rangeMin));

		if (powerScale > 0.0f)
		{
			ThinksquirrelSoftware.Utilities.CameraShake.Shake(numShakes,
				powerScale * positionExtents.ToVector(),
				powerScale * rotationExtents.ToVector(),
				powerScale * initialDistance,
				speed,
				decay,
                0.0f,
				true);
		}
		yield return null;
	}
}
