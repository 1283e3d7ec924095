/*
 * Serializable point in time with sky and sunset colors, preset to (127,127,127,255) and all
 * zeros.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SkyColorMoment
{
	public float mTime;
	public ColorSerialized mSkyColor = new ColorSerialized(127, 127, 127, 255);
	public ColorSerialized mSunsetColor = new ColorSerialized(0, 0, 0, 0);
}
