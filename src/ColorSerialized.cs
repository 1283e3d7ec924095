/*
 * Holds a colour as integer channels for XML and converts it to Unity's 0-1 Color.
 */
using System;
using UnityEngine;

// XML-friendly colour with 0-255 channels.
[Serializable]
public class ColorSerialized {
	public int r;
	public int g;
	public int b;
	public int a;

	public ColorSerialized() {
	}

	public ColorSerialized(int r, int g, int b, int a) {
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// Each channel is divided by 255, so 51 gives 0.2.
	/// </summary>
	public Color ToColor() {
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}
}
