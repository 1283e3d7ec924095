/*
 * Plain data pairing a preview GameObject with its WorldInfo and precache state.
 */
using UnityEngine;

public class WorldPreviewObject
{
	public GameObject previewGameObject;
	public WorldInfo worldInfo;
	public WorldInfo.PrecacheState currentPrecacheState;
}
