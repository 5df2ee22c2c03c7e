// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): AudioSource, AudioClip, AudioListener, AudioMixerGroup.
// Written from the callers in src/. Plain holders: nothing is heard; a source keeps its settings and whether it plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        float volumeValue = 1f;

        public AudioClip clip { get; set; }
        public float volume { get { return volumeValue; } set { volumeValue = System.Math.Clamp(value, 0f, 1f); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; time = 0f; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
