using UnityEngine;

/// <summary>
/// Platform-native start-up hook; the DRM-free build has nothing native to set up.
/// </summary>
public static class NativeInterface
{
	public static void DoNativeInit()
	{
		Debug.Log("NativeInterface.DoNativeInit");
	}
}
