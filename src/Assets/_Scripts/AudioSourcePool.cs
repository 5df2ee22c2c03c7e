using UnityEngine;
using UnityEngine.Audio;

// The scene's hold on the mixer group that game sounds play through.
public class AudioSourcePool : MonoBehaviour {

    public static AudioSourcePool instance;

    public AudioMixerGroup mixerGroup;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
