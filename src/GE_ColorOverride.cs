/*
 * Game event that hands a LightOverride to the sun pivot. The override can replace the sky,
 * sunlight, ambient and screen colours and the sun intensity, with blend-in, duration and
 * blend-out times, a priority, a tag and a blend weight. Execute passes the event's single
 * LightOverride instance to SunPivot.AddColorOverride and ends at once; nothing happens when the
 * game state has no sun pivot. OnGUI edits that same instance. LightOverride holds the settings
 * and stores its flags, timings, priority and tag as XML attributes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class GE_ColorOverride : GameEventBase
{
	public LightOverride colorOverride = new LightOverride();

    public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
    {
        SunPivot sun = GameState.Instance().sunPivot;
        if (sun)
        {
            // The event's own LightOverride object is passed as is; no copy is made here.
            sun.AddColorOverride(colorOverride);	
        }
        yield break;
    }

    public override void OnGUI()
	{
		// Each override flag is edited first, and its value field is drawn only while the flag is
		// set. Clearing a flag hides the field but leaves the stored value in place.
		GameEventEditor.DoGUIBool("Override Sky Color:", ref colorOverride.mOverrideSkyColor);
		if (colorOverride.mOverrideSkyColor)
		{
			GameEventEditor.DoGUIColor("Sky Color:", ref colorOverride.mSkyColor);
		}

		GameEventEditor.DoGUIBool("Override Sunlight Color:", ref colorOverride.mOverrideSunColor);
		if (colorOverride.mOverrideSunColor)
		{
			GameEventEditor.DoGUIColor("Sunlight Color:", ref colorOverride.mSunColor);
		}

		GameEventEditor.DoGUIBool("Override Sunlight Intensity:", ref colorOverride.mOverrideSunIntensity);
		if (colorOverride.mOverrideSunIntensity)
		{
			GameEventEditor.DoGUIFloat("Sunlight Intensity:", ref colorOverride.mSunIntensity, colorOverride);
		}

		GameEventEditor.DoGUIBool("Override Ambient Color:", ref colorOverride.mOverrideAmbientColor);
		if (colorOverride.mOverrideAmbientColor)
		{
			GameEventEditor.DoGUIColor("Ambient Color:", ref colorOverride.mAmbientColor);
		}

		GameEventEditor.DoGUIBool("Override Screen Color:", ref colorOverride.mOverrideScreenColor);
		if (colorOverride.mOverrideScreenColor)
		{
			GameEventEditor.DoGUIColor("Screen Color:", ref colorOverride.mScreenColor);
		}

		// The three timing fields and the blend weight are always shown, whatever the override
		// flags are set to.
		GameEventEditor.DoGUIFloat("Blend in time:", ref colorOverride.mBlendInTime, colorOverride);
		GameEventEditor.DoGUIFloat("Duration", ref colorOverride.mDuration, colorOverride);
		GameEventEditor.DoGUIFloat("Blend out time:", ref colorOverride.mBlendOutTime, colorOverride);

		// This class only stores the tag string; the label describes how tags are treated
		// elsewhere.
		GameEventEditor.DoGUIString("Override Tag: (Only one override w/ same tag & type allowed)", ref colorOverride.mTag, 150);
		GameEventEditor.DoGUIInt("Priority", ref colorOverride.mPriority, colorOverride);

		GameEventEditor.DoGUIFloat("Blend Weight:", ref colorOverride.mBlendWeight, colorOverride);
   }
}


[System.Serializable]
public class LightOverride
{
	public LightOverride()
	{
			// The sun, sky and ambient colours get 255 as their fourth component, and the screen
			// colour gets 0.
			mSunColor = new ColorSerialized(0, 0, 0, 255);
			mSkyColor = new ColorSerialized(0, 0, 0, 255);
			mAmbientColor = new ColorSerialized(0, 0, 0, 255);
			mScreenColor = new ColorSerialized(0, 0, 0, 0);
		
	}
	// Xml Attributes
	[System.Xml.Serialization.XmlAttribute("override_suncolor")]
	public bool mOverrideSunColor = false;
	[System.Xml.Serialization.XmlAttribute("override_skycolor")]
	public bool mOverrideSkyColor = false;
	[System.Xml.Serialization.XmlAttribute("override_ambientcolor")]
	public bool mOverrideAmbientColor = false;
	[System.Xml.Serialization.XmlAttribute("override_screencolor")]
	public bool mOverrideScreenColor = false;
	[System.Xml.Serialization.XmlAttribute("override_intensity")]
	public bool mOverrideSunIntensity = false;

	/// <summary>
	/// The colour fields have no XmlAttribute. Unlike the flags and timings, XmlSerializer writes
	/// them as child elements.
	/// </summary>
	public ColorSerialized mSunColor;
	public ColorSerialized mSkyColor;
	public ColorSerialized mAmbientColor;
	public ColorSerialized mScreenColor;

	[System.Xml.Serialization.XmlAttribute("intensity")]
	public float mSunIntensity = 0.25f;

	[System.Xml.Serialization.XmlAttribute("blendweight")]
	public float mBlendWeight = 1.0f;			// Blend weight after it has blended in

	[System.Xml.Serialization.XmlAttribute("duration")]
	public float mDuration = 0.0f;

	[System.Xml.Serialization.XmlAttribute("blendintime")]
	public float mBlendInTime = 0.5f;

	[System.Xml.Serialization.XmlAttribute("blendouttime")]
	public float mBlendOutTime = 0.5f;

	[System.Xml.Serialization.XmlAttribute("priority")]
    public int mPriority = 1;

	[System.Xml.Serialization.XmlAttribute("tag")]
	public string mTag = string.Empty;
};
