using UnityEngine;
using System.Collections.Generic;

// The sun. The pivot's up axis points at the sun; it turns about z from worldDef.sunBeginRotation by
// sunRotationRate degrees a second toward GameState.mMaxSunAngle (mMinSunAngle when the rate is
// negative), and the sun has set once it gets there. It also lights the ship (Player.CurrentLightLevel),
// colours the sky from worldDef.skyColors and blends the colour overrides in and out.
public class SunPivot : MonoBehaviour {

	public Vector3 mHorizonRootObjOffset;
	public Color defaultScreenFadeColor = new Color(0f, 0f, 0f, 0f);
	public float mSpeedBoostDaylightSeconds = 4f;	// how far a speed boost turns the sun back

	WorldDefinition worldDef;
	Player mPlayer;
	Light mSunLight;
	Color mDefaultSkyColor;
	float mSunAngle;
	bool mRoundActive;
	List<LightOverrideInstance> mOverrides = new List<LightOverrideInstance>();

	public void Init() {
		mSunLight = GetComponentInChildren<Light>();
		mDefaultSkyColor = RenderSettings.fogColor;
	}

	public void SetPlayer(Player p) {
		mPlayer = p;
	}

	public void ResetRound(WorldDefinition def) {
		worldDef = def;
		mSunAngle = def.sunBeginRotation;
		mOverrides.Clear();
	}

	public void BeginRound() {
		mRoundActive = true;
	}

	public void EndRound() {
		mRoundActive = false;
	}

	public bool SunIsSet() {
		if (worldDef == null || worldDef.ignoreShadows)
			return false;
		GameState gs = GameState.Instance();
		return worldDef.sunRotationRate >= 0f ? mSunAngle >= gs.mMaxSunAngle : mSunAngle <= gs.mMinSunAngle;
	}

	void Update() {
		UpdateColorOverrides(Time.deltaTime);
		if (worldDef == null)
			return;

		GameState gs = GameState.Instance();
		if (gs.mCurrentState == CurrentGameState.GS_EditMode && gs.editor) {
			mSunAngle = Mathf.Lerp(gs.mMinSunAngle, gs.mMaxSunAngle, gs.editor.sunSliderPct);
		} else if (mRoundActive && !worldDef.ignoreShadows && !SunIsSet()) {
			float a = mSunAngle + worldDef.sunRotationRate * Time.deltaTime;
			mSunAngle = worldDef.sunRotationRate >= 0f ? Mathf.Min(a, gs.mMaxSunAngle) : Mathf.Max(a, gs.mMinSunAngle);
		}
		transform.rotation = Quaternion.Euler(0f, worldDef.sunRotationAroundUp, mSunAngle);

		ApplyColors();

		// The ship is lit unless a building or a cloud stands between it and the sun, or the sun has set.
		if (mPlayer && mRoundActive) {
			bool shaded = SunIsSet() || Physics.Raycast(mPlayer.transform.position, transform.up, 5000f, (1 << GameState.LAYER_BUILDINGS) | (1 << GameState.LAYER_CLOUDS));
			mPlayer.CurrentLightLevel = shaded ? 0f : 1f;
		}
	}

	void ApplyColors() {
		Color sky = mDefaultSkyColor, sunset = new Color(0f, 0f, 0f, 0f);
		SampleSkyColors(ref sky, ref sunset);
		Color sun = Color.Lerp(Color.white, new Color(sunset.r, sunset.g, sunset.b, 1f), sunset.a);
		Color ambient = worldDef.ambientLightColorDefault.ToColor();
		float intensity = worldDef.sunLightDefaultIntensity;

		foreach (LightOverrideInstance inst in mOverrides) {
			LightOverride o = inst.mOverride;
			float w = inst.mCurrentWeight;
			if (o.mOverrideSkyColor) sky = Color.Lerp(sky, o.mSkyColor.ToColor(), w);
			if (o.mOverrideSunColor) sun = Color.Lerp(sun, o.mSunColor.ToColor(), w);
			if (o.mOverrideAmbientColor) ambient = Color.Lerp(ambient, o.mAmbientColor.ToColor(), w);
			if (o.mOverrideSunIntensity) intensity = Mathf.Lerp(intensity, o.mSunIntensity, w);
		}

		RenderSettings.fogColor = sky;
		RenderSettings.ambientLight = ambient;
		if (Camera.main)
			Camera.main.backgroundColor = sky;
		if (mSunLight) {
			mSunLight.color = sun;
			mSunLight.intensity = intensity;
		}
	}

	// Sky and sunset colours at the current sun angle, between the two nearest moments.
	void SampleSkyColors(ref Color sky, ref Color sunset) {
		SkyColorMoment below = null, above = null;
		foreach (SkyColorMoment m in worldDef.skyColors) {
			if (m.mTime <= mSunAngle && (below == null || m.mTime > below.mTime)) below = m;
			if (m.mTime >= mSunAngle && (above == null || m.mTime < above.mTime)) above = m;
		}
		if (below == null) below = above;
		if (above == null) above = below;
		if (below == null)
			return;
		float t = above.mTime > below.mTime ? (mSunAngle - below.mTime) / (above.mTime - below.mTime) : 0f;
		sky = Color.Lerp(below.mSkyColor.ToColor(), above.mSkyColor.ToColor(), t);
		sunset = Color.Lerp(below.mSunsetColor.ToColor(), above.mSunsetColor.ToColor(), t);
	}

	// Kept in priority order, so higher priorities are blended last and win. A tagged override replaces
	// the one with the same tag and the same channels.
	public void AddColorOverride(LightOverride o) {
		if (!string.IsNullOrEmpty(o.mTag))
			mOverrides.RemoveAll(i => i.mOverride.mTag == o.mTag && SameChannels(i.mOverride, o));
		int at = mOverrides.Count;
		while (at > 0 && mOverrides[at - 1].mOverride.mPriority > o.mPriority)
			at--;
		mOverrides.Insert(at, new LightOverrideInstance(o));
	}

	static bool SameChannels(LightOverride a, LightOverride b) {
		return a.mOverrideSkyColor == b.mOverrideSkyColor && a.mOverrideSunColor == b.mOverrideSunColor && a.mOverrideAmbientColor == b.mOverrideAmbientColor
			&& a.mOverrideScreenColor == b.mOverrideScreenColor && a.mOverrideSunIntensity == b.mOverrideSunIntensity;
	}

	// Blends the tagged overrides out.
	public void RemoveColorOverride(string tag) {
		foreach (LightOverrideInstance i in mOverrides)
			if (i.mOverride.mTag == tag)
				i.mTimeLeft = -1f;
	}

	// Each override blends in to mBlendWeight, holds for mDuration (mTimeLeft counts it down) and
	// blends out once mTimeLeft is below zero.
	public void UpdateColorOverrides(float dt) {
		for (int n = mOverrides.Count - 1; n >= 0; n--) {
			LightOverrideInstance i = mOverrides[n];
			LightOverride o = i.mOverride;
			if (i.mTimeLeft >= 0f) {
				if (i.mCurrentWeight < o.mBlendWeight)
					i.mCurrentWeight = o.mBlendInTime > 0f ? Mathf.Min(o.mBlendWeight, i.mCurrentWeight + dt * o.mBlendWeight / o.mBlendInTime) : o.mBlendWeight;
				else
					i.mTimeLeft -= dt;
			} else {
				i.mCurrentWeight = o.mBlendOutTime > 0f ? i.mCurrentWeight - dt * o.mBlendWeight / o.mBlendOutTime : 0f;
				if (i.mCurrentWeight <= 0f)
					mOverrides.RemoveAt(n);
			}
		}

		// ScreenFadeManager draws the screen colour and switches itself off when it is clear.
		RaceTheSunHUD hud = RaceTheSunHUD.Instance();
		if (hud && hud.fadeManager && GetCurrentScreenColor(defaultScreenFadeColor).a > 0f)
			hud.fadeManager.gameObject.SetActive(true);
	}

	public Color GetCurrentScreenColor(Color dflt) {
		Color c = dflt;
		foreach (LightOverrideInstance i in mOverrides)
			if (i.mOverride.mOverrideScreenColor)
				c = Color.Lerp(c, i.mOverride.mScreenColor.ToColor(), i.mCurrentWeight);
		return c;
	}

	// "Daylight Extended!": the sun goes back a few seconds of its travel.
	public void GotSpeedBoost() {
		if (worldDef == null || worldDef.ignoreShadows)
			return;
		float back = mSunAngle - worldDef.sunRotationRate * mSpeedBoostDaylightSeconds;
		mSunAngle = worldDef.sunRotationRate >= 0f ? Mathf.Max(back, worldDef.sunBeginRotation) : Mathf.Min(back, worldDef.sunBeginRotation);
	}

	public void GlancedBuilding() {
		Flash("GlancedBuilding", new ColorSerialized(255, 255, 255, 60), 0.3f);
	}

	public void HitPainPowerup() {
		Flash("HitPainPowerup", new ColorSerialized(255, 0, 0, 110), 0.6f);
	}

	void Flash(string tag, ColorSerialized color, float blendOut) {
		LightOverride o = new LightOverride();
		o.mOverrideScreenColor = true;
		o.mScreenColor = color;
		o.mBlendInTime = 0.05f;
		o.mDuration = 0.05f;
		o.mBlendOutTime = blendOut;
		o.mTag = tag;
		AddColorOverride(o);
	}
}
