using UnityEngine;

// Holds the twist of the ship's trail; Player sets it every frame from the roll.
public class TrailTwist : MonoBehaviour
{
	public float twistValue;
}
