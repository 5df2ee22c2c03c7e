/*
 * Plays the game's sound effects and music from one component on the Global object. Effects cycle
 * through eight child sources in turn; each sound type's clips are loaded from Resources by the
 * enum's name on first use and cached, or set from outside. Music loops on one source and a
 * separate source holds the outro, which Update starts once a non-looping pass has ended, while it
 * also raises dipped music back to full. LateUpdate keeps attached effect sources on their
 * targets. The sound switch is kept in PlayerPrefs and applied through AudioListener.volume.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour {

    public enum SoundType
    {
        None = 0,
        UI_Select = 1,
        UI_Button_Back = 2,
        UI_WooshIn = 3,
        Crash = 4,
        DistantExplosion = 5,
        PlayerScream = 6,
        ShortScream = 7,
        PlayerHurt = 8,
        MissileLaunch = 9,
        WaterSplash = 10,
        ShieldPickupOff = 11,
        ArmorHit = 12,
        PresentAwardSmall = 13,
        CoinPickup = 14
    }

    /// <summary>
    /// Caps overlapping effects at eight: the ninth call reuses source 0 whether or not its sound
    /// has finished.
    /// </summary>
    private const int SOURCE_COUNT = 8;
    private const string SOUND_ENABLED_KEY = "SoundEnabled";
    private const float DIP_VOLUME = 0.25f;
    /// <summary>
    /// Volume regained per second of unscaled time: from the 0.25 dip the music is back at full
    /// after 1.5 seconds.
    /// </summary>
    private const float DIP_RECOVER_RATE = 0.5f;

    private static AudioManager _instance = null;

    // Made on the Global object the first time it is asked for, as the other managers there are.
    public static AudioManager instance {
        get {
            if (_instance == null) {
                _instance = Global.instance.gameObject.AddComponent<AudioManager>();
            }
            return _instance;
        }
    }

    // Sound effects play round-robin through a fixed set of sources, as FXManager does with its effects.
    AudioSource[] sources;
    /// <summary>
    /// Indexed like sources: the transform each source follows, or null.
    /// </summary>
    Transform[] followTargets;
    int nextSource;

    AudioSource musicSource;
    AudioSource outroSource;
    bool outroPending;

    Dictionary<SoundType, AudioClip[]> clips = new Dictionary<SoundType, AudioClip[]>();

    void Awake()
    {
        sources = new AudioSource[SOURCE_COUNT];
        followTargets = new Transform[SOURCE_COUNT];
        for (int i = 0; i < SOURCE_COUNT; i++)
        {
            GameObject sourceObj = new GameObject("SoundEffect" + i);
            sourceObj.transform.parent = transform;
            sources[i] = sourceObj.AddComponent<AudioSource>();
        }

        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.clip = Resources.Load<AudioClip>(Global.ResourceRoot + "/Sounds/Music");
        musicSource.loop = true;

        outroSource = gameObject.AddComponent<AudioSource>();
        outroSource.clip = Resources.Load<AudioClip>(Global.ResourceRoot + "/Sounds/MusicOutro");

        // Applies the saved switch at start; a player who never set it hears sound, as the default
        // is 1.
        AudioListener.volume = IsSoundEnabled() ? 1.0f : 0.0f;
    }

    public void PlaySoundEffect(SoundType type)
    {
        PlaySoundEffect(type, false, false, null);
    }

    // spatial: the sound is heard from location; attach: it follows location while it plays.
    public void PlaySoundEffect(SoundType type, bool spatial, bool attach, Transform location)
    {
        AudioClip clip = GetClip(type);
        if (clip == null)
        {
            return;
        }

        int index = nextSource;
        // Wraps back to 0 after 7.
        nextSource = (nextSource + 1) % sources.Length;

        AudioSource source = sources[index];
        // Without a location the source sits on the manager and plays fully 2D.
        bool placed = spatial && location != null;
        source.transform.position = placed ? location.position : transform.position;
        source.spatialBlend = placed ? 1.0f : 0.0f;
        // Cleared when not attaching, so a reused source stops following the previous sound's
        // target.
        followTargets[index] = (placed && attach) ? location : null;

        if (AudioSourcePool.instance != null)
        {
            source.outputAudioMixerGroup = AudioSourcePool.instance.mixerGroup;
        }

        // Stopping first cuts whatever the reused source was still playing before the new clip
        // starts.
        source.Stop();
        source.clip = clip;
        source.Play();
    }

    // The clips a sound type picks from at random; an empty set plays nothing.
    public void SetClipArray(AudioClip[] clipArray, SoundType type)
    {
        // A null array is kept as empty, which GetClip treats as silence instead of falling back
        // to Resources.
        clips[type] = clipArray ?? new AudioClip[0];
    }

    AudioClip GetClip(SoundType type)
    {
        if (type == SoundType.None)
        {
            return null;
        }

        AudioClip[] set;
        if (!clips.TryGetValue(type, out set))
        {
            // A type first asked for loads Sounds/<name>, e.g. Sounds/Crash; a missing file caches
            // a null clip, so that type stays silent without loading again.
            set = new AudioClip[] { Resources.Load<AudioClip>(Global.ResourceRoot + "/Sounds/" + type) };
            clips[type] = set;
        }

        if (set.Length == 0)
        {
            return null;
        }
        return set[Random.Range(0, set.Length)];
    }

    public void StartMusic(float time)
    {
        // Cancels an outro still waiting from an earlier PlayOutro.
        outroPending = false;
        outroSource.Stop();
        musicSource.loop = true;
        musicSource.volume = 1.0f;
        musicSource.time = time;
        musicSource.Play();
    }

    // The run is over: immediately cuts the music to its outro, otherwise the outro follows the current loop.
    public void PlayOutro(bool immediate)
    {
        musicSource.loop = false;
        // With no music playing the outro starts at once; otherwise Update starts it after the now
        // non-looping pass ends.
        if (immediate || !musicSource.isPlaying)
        {
            musicSource.Stop();
            outroSource.Play();
            outroPending = false;
        }
        else
        {
            outroPending = true;
        }
    }

    // Lowers the music for a moment (a reward sound over it); it comes back up by itself.
    public void DipMusic()
    {
        musicSource.volume = DIP_VOLUME;
    }

    public bool IsSoundEnabled()
    {
        return PlayerPrefs.GetInt(SOUND_ENABLED_KEY, 1) == 1;
    }

    public void EnableSound(bool enable)
    {
        PlayerPrefs.SetInt(SOUND_ENABLED_KEY, enable ? 1 : 0);
        AudioListener.volume = enable ? 1.0f : 0.0f;
    }

    void Update()
    {
        if (musicSource.volume < 1.0f)
        {
            musicSource.volume = Mathf.MoveTowards(musicSource.volume, 1.0f, DIP_RECOVER_RATE * Time.unscaledDeltaTime);
        }

        // Fires once: the flag is cleared before the outro plays.
        if (outroPending && !musicSource.isPlaying)
        {
            outroPending = false;
            outroSource.Play();
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < sources.Length; i++)
        {
            if (followTargets[i] != null)
            {
                sources[i].transform.position = followTargets[i].position;
            }
        }
    }
}
