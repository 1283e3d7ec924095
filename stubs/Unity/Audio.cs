// Stand-in for UnityEngine (Unity engine): audio components. They hold their settings and play no sound.
namespace UnityEngine
{
    public enum AudioSpeakerMode { Raw, Mono, Stereo, Quad, Surround, Mode5point1, Mode7point1, Prologic }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public bool loop;
        /// <summary>
        /// Play, Stop and PlayOneShot make no sound here, unlike in Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
    }

    public static class AudioSettings
    {
        public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
    }
}
