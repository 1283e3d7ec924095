using UnityEngine;

/// <summary>
/// Plays the round's music and routes one-shot effects through the sfx volume. The music follows
/// the game state and rises a little with each stage and during a speed boost.
/// </summary>
public class MusicGenerator : MonoBehaviour
{
	AudioSource mMusicSource;
	float mMusicVolume = 1f;
	float mSfxVolume = 1f;
	int mStage;
	bool mBoosting;

	public void Init()
	{
		mMusicSource = gameObject.AddComponent<AudioSource>();
		mMusicSource.loop = true;
		GameOptions options = GameState.Instance().mOptions;
		SetMusicVolume(options.mMusicVolume);
		SetSfxVolume(options.mSfXVolume);
	}

	public void SetGameState(CurrentGameState s)
	{
		if (s != CurrentGameState.GS_Playing)
		{
			StopAll();
		}
	}

	// The world's override music if it has one, else the first clip of the asset library.
	public void StartRound()
	{
		GameState gs = GameState.Instance();
		AudioRef[] clips = gs.mAssetLibrary != null ? gs.mAssetLibrary.mMusicClips : null;
		AudioClip clip = null;
		if (clips != null && clips.Length > 0)
		{
			clip = clips[0].audioClip;
			if (gs.worldDef != null && gs.worldDef.overrideMusic)
			{
				foreach (AudioRef r in clips)
				{
					if (r.id == gs.worldDef.overrideMusicId)
					{
						clip = r.audioClip;
					}
				}
			}
		}
		mStage = 0;
		mBoosting = false;
		mMusicSource.clip = clip;
		UpdateMusic();
		if (clip)
		{
			mMusicSource.Play();
		}
	}

	public void StopAll()
	{
		mBoosting = false;
		mMusicSource.Stop();
	}

	public void EndStage(int stage)
	{
		mStage = stage + 1;
		UpdateMusic();
	}

	public void PlayerDied()
	{
		StopAll();
	}

	// The jump has its own sound (played by Player); the music carries on.
	public void PlayerJumped()
	{
	}

	public void PlayerStartedSpeedPowerup()
	{
		mBoosting = true;
		UpdateMusic();
	}

	public void PlayerEndingSpeedPowerup()
	{
		mBoosting = false;
		UpdateMusic();
	}

	public void PlayOneShotFX(AudioClip clip, AudioSource src, float volume = 1f)
	{
		src.PlayOneShot(clip, volume * mSfxVolume);
	}

	public void SetMusicVolume(float v)
	{
		mMusicVolume = Mathf.Clamp01(v);
		UpdateMusic();
	}

	public void SetSfxVolume(float v)
	{
		mSfxVolume = Mathf.Clamp01(v);
	}

	void UpdateMusic()
	{
		mMusicSource.volume = mMusicVolume;
		mMusicSource.pitch = 1f + 0.02f * mStage + (mBoosting ? 0.05f : 0f);
	}
}
