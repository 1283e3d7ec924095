
/*
 * Pairs a LightOverride with a countdown seeded from its mDuration and a current weight.
 */
using UnityEngine;

public class LightOverrideInstance {

	public LightOverride mOverride;

	public float mTimeLeft;

	public float mCurrentWeight;

	public LightOverrideInstance(LightOverride overrideParms) {
		mOverride = overrideParms;

		mTimeLeft = overrideParms.mDuration;
	}
}
