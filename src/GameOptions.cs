using System;

// Player options; volumes 0-1.
[Serializable]
public class GameOptions {
	public float mMusicVolume = 1f;
	public float mSfXVolume = 1f;
}
