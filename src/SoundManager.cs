using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton that loads clips by key, plays them on shared or given sources, and sets mixer group
/// volumes from SoundSettings.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [SerializeField]
    private AudioMixer audioMixer;

    [SerializeField]
    private AudioSource source;

    [SerializeField]
    private AudioSource[] effectSource;

    [SerializeField]
    private AudioMixerGroup defaultMixerGroup;

    private Dictionary<string, AudioClip[]> soundLibrary = new Dictionary<string, AudioClip[]>();

    /// <summary>
    /// Maps each known source to the callback to run when its clip finishes; null means no
    /// callback.
    /// </summary>
    private Dictionary<AudioSource, OnPlaybackFinished> audioSources = new Dictionary<AudioSource, OnPlaybackFinished>();

    private List<AudioSource> currentlyPlaying = new List<AudioSource>();

    public delegate void OnPlaybackFinished();

    [System.Serializable]
    public struct SoundSettings
    {
        public float masterVolume;
        public float ambientVolume;
        public float UIVolume;
        public float musicVolume;
        public bool masterMute;
        public bool ambientMute;
        public bool UIMute;
        public bool musicMute;
    }

    public static SoundManager instance;

    private SoundSettings currentSettings;

    /// <summary>
    /// A second instance destroys its game object and skips the rest of Awake.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Dictionary.Add throws on a duplicate key, so the same source must not appear twice among
        // source and effectSource.
        audioSources.Add(source, null);
        foreach (AudioSource effect in effectSource)
        {
            audioSources.Add(effect, null);
        }

        // initial settings here
        InitSettings();
    }

    void Start()
    {

    }

    /// <summary>
    /// Initialize all settings.
    /// Master mute and other settings can be overwritten when a savegame is loaded.
    /// But sometimes the settings won't be loaded, because the user did not save his settings,
    /// or he quittet the game without saving.
    /// </summary>
    private void InitSettings()
    {
        // The volumes are mixer exposed values, so 0 means no attenuation and nothing is muted.
        SoundSettings settings = new SoundSettings
        {
            masterMute = false,
            ambientMute = false,
            UIMute = false,
            musicMute = false,
            masterVolume = 0,
            ambientVolume = 0,
            UIVolume = 0,
            musicVolume = 0
        };
        ApplySettings(settings);
    }

    /// <summary>
    /// Safes the current settings which are used by this sound manager
    /// </summary>
    /// <param name="serializer">Serializer which is used to safe the setting values</param>
    public void SaveSettings(Serializer serializer)
    {
        serializer.Serialize<SoundSettings>(ref currentSettings);
    }
    public void LoadSettings(Serializer serializer)
    {
        serializer.Serialize<SoundSettings>(ref currentSettings);
        ApplySettings(currentSettings);
    }

    /// <summary>
    /// Returns the current settings.
    /// </summary>
    /// <returns>current settings as SoundSttings struct</returns>
    public SoundSettings GetCurrentSettings()
    {
        return currentSettings;
    }

    /// <summary>
    /// Applies SoundSettings.
    /// </summary>
    /// <param name="settings">the SoundSttings struct to apply</param>
    public void ApplySettings(SoundSettings settings)
    {
        // -80 is used as the mute level instead of setting the volume to zero.
        float masterVol = (settings.masterMute) ? -80f : settings.masterVolume;
        float ambientVol = (settings.ambientMute) ? -80f : settings.ambientVolume;
        float UIVol = (settings.UIMute) ? -80f : settings.UIVolume;
        float musicVol = (settings.musicMute) ? -80f : settings.musicVolume;

        audioMixer.SetFloat("MasterVolume", masterVol);
        audioMixer.SetFloat("AmbientVolume", ambientVol);
        audioMixer.SetFloat("UIVolume", UIVol);
        audioMixer.SetFloat("MusicVolume", musicVol);

        // Stored only after the mixer is set, so DiscardSettingChanges and UnmuteAllButMusic
        // return to these values.
        currentSettings = settings;
    }

    /// <summary>
    /// Mutes the all sounds, but not the music.
    /// </summary>
    public void MuteAllButMusic()
    {
        float ambientVol = -80f;
        float UIVol = -80f;

        audioMixer.SetFloat("AmbientVolume", ambientVol);
        audioMixer.SetFloat("UIVolume", UIVol);
    }

    /// <summary>
    /// Unmutes the all sounds, but not the music.
    /// </summary>
    public void UnmuteAllButMusic()
    {
        // Restores the stored volumes, keeping channels that are set to muted silent.
        float ambientVol = (currentSettings.ambientMute) ? -80f : currentSettings.ambientVolume;
        float UIVol = (currentSettings.UIMute) ? -80f : currentSettings.UIVolume;

        audioMixer.SetFloat("AmbientVolume", ambientVol);
        audioMixer.SetFloat("UIVolume", UIVol);
    }

    public void Clear()
    {
        currentlyPlaying.Clear();
        audioSources.Clear();
    }

    /// <summary>
    /// Shows the setting changes a user made, immediately.
    /// The user-interface choice won't change any settings.
    /// </summary>
    /// <param name="settings">A SoundSettings struct with the user-interface choice</param>
    public void PreviewSettings(SoundSettings settings)
    {
        // Same mapping as ApplySettings but currentSettings is left unchanged, so a preview can be
        // undone.
        float masterVol = (settings.masterMute) ? -80f : settings.masterVolume;
        float ambientVol = (settings.ambientMute) ? -80f : settings.ambientVolume;
        float UIVol = (settings.UIMute) ? -80f : settings.UIVolume;
        float musicVol = (settings.musicMute) ? -80f : settings.musicVolume;

        audioMixer.SetFloat("MasterVolume", masterVol);
        audioMixer.SetFloat("AmbientVolume", ambientVol);
        audioMixer.SetFloat("UIVolume", UIVol);
        audioMixer.SetFloat("MusicVolume", musicVol);
    }

    /// <summary>
    /// Discards all setting changes a user made. The audio mixer is reseted to the
    /// last saved configuration.
    /// </summary>
    public void DiscardSettingChanges()
    {
        ApplySettings(currentSettings);
    }

    // Update is called once per frame
    void Update()
    {
        // Finished sources are gathered here and taken out of currentlyPlaying, so their
        // callback runs once.
        List<AudioSource> remove = new List<AudioSource>();

        foreach (AudioSource src in currentlyPlaying)
        {
            if (src != null && !src.isPlaying)
            {
                remove.Add(src);

                if (audioSources.ContainsKey(src) && audioSources[src] != null)
                {
                    audioSources[src]();
                }
            }
        }

        foreach (AudioSource src in remove)
        {
            currentlyPlaying.Remove(src);
        }
    }

    /// <summary>
    /// Keys must be unique: calling this twice throws, because soundLibrary.Add rejects existing
    /// keys.
    /// </summary>
    public void LoadAudioClips()
    {
        #region ui_sound

        LoadSoundFile("UI_click_button", "Sounds/UI_click_button");
        LoadSoundFile("UI_close_element", "Sounds/UI_close_element");
        LoadSoundFile("UI_click_inactive_button", "Sounds/UI_click_inactive_button");
        LoadSoundFile("UI_open_menue", "Sounds/UI_open_menue");
        LoadSoundFile("UI_change_tab", "Sounds/UI_change_tab");
        LoadSoundFile("Object_pick_up", "Sounds/Object_pick_up");
        LoadSoundFile("Object_drop", "Sounds/Object_drop");

        #endregion ui_sound

        #region battle

        LoadSoundFiles("battle_shoot_cannon", "Sounds/CannonFire_01", "Sounds/CannonFire_02");
        LoadSoundFiles("battle_dice_roll", "Sounds/DiceRoll_01");
        LoadSoundFiles("battle_drop_points", "Sounds/DropCaptainPoints_01", "Sounds/DropCaptainPoints_02", "Sounds/DropCaptainPoints_03");
        LoadSoundFiles("battle_knife_hit", "Sounds/KnifeHit_01", "Sounds/KnifeHit_02", "Sounds/KnifeHit_03", "Sounds/KnifeHit_04");
        LoadSoundFiles("battle_impact", "Sounds/WaterImpact_01", "Sounds/WoodImpact_01", "Sounds/WoodImpact_02");
        LoadSoundFiles("battle_slide", "Sounds/WoodSlide_01");
        LoadSoundFiles("battle_ship_sinking", "Sounds/ShipSinking_01");
        LoadSoundFiles("battle_ship_immovable", "Sounds/ShipImmovable_01");

        #endregion battle

        #region ambient

        LoadSoundFile("ambient_ocean", "Sounds/Ambient/OceanLoop");
        LoadSoundFile("ambient_shoreline", "Sounds/Ambient/ShorelineAmbience");
        LoadSoundFile("ambient_town_default", "Sounds/Ambient/TownAmbience");
        LoadSoundFile("ambient_town_fire", "Sounds/Ambient/TownFireLoop");
        LoadSoundFile("ambient_town_plaque", "Sounds/Ambient/TownPlaqueLoop");
        LoadSoundFiles("ambient_ship", "Sounds/Ambient/ShipAmbientLoop");
        LoadSoundFile("ambient_ship_docking", "Sounds/Ambient/ShipDocking");

        LoadSoundFiles("ambient_seagull", "Sounds/Ambient/Seagull 001", "Sounds/Ambient/Seagull 002", "Sounds/Ambient/Seagull 003", "Sounds/Ambient/Seagull 004");
        LoadSoundFiles("ambient_sparrow", "Sounds/Ambient/Sparrow 001", "Sounds/Ambient/Sparrow 002", "Sounds/Ambient/Sparrow 003");
        LoadSoundFiles("ambient_crow", "Sounds/Ambient/Crow 001", "Sounds/Ambient/Crow 002", "Sounds/Ambient/Crow 003");
        LoadSoundFile("ambient_trees", "Sounds/Ambient/TreesAmbience");

        #endregion ambient

        #region other

        LoadSoundFile("marry", "Sounds/ChurchBells");
        LoadSoundFile("cheers", "Sounds/CrowdCheers");

        #endregion other
    }

    public void PlaySound(string key, bool loop = false)
    {
        PlaySound(key, source, loop);
    }

    public void PlayEffectSound(string key, int index = 0, bool loop = false)
    {
        // Index must be within effectSource, or this throws.
        PlaySound(key, effectSource[index], loop);
    }

    public void PlaySound(string key, AudioSource source, bool loop = false, OnPlaybackFinished callback = null)
    {
        if (source == null) return;

        if (source.outputAudioMixerGroup == null)
        {
            source.outputAudioMixerGroup = defaultMixerGroup;
        }

        if (!audioSources.ContainsKey(source))
        {
            audioSources.Add(source, callback);
        }
        else
        {
            // A new play replaces the source's earlier callback, so only the latest callback runs.
            audioSources[source] = callback;
        }

        if (!currentlyPlaying.Contains(source))
        {
            currentlyPlaying.Add(source);
        }

        // An unknown key throws KeyNotFoundException here, after the source has already been
        // registered.
        if (soundLibrary[key].Length == 0)
        {
            return;
        }

        AudioClip sound;
        // Keys with several clips play one picked at random each time.
        int randomIndex = UnityEngine.Random.Range(0, soundLibrary[key].Length);
        sound = soundLibrary[key][randomIndex];

        source.loop = loop;
        source.clip = sound;

        source.Play();
    }

    private void LoadSoundFile(string key, string path)
    {
        // A missing resource is stored as a null clip, not skipped.
        AudioClip[] files = new AudioClip[] { Resources.Load(path, typeof(AudioClip)) as AudioClip };
        soundLibrary.Add(key, files);
    }

    private void LoadSoundFiles(string key, params string[] files)
    {
        AudioClip[] fileContainer = new AudioClip[files.Length];

        for (int i = 0; i < files.Length; ++i)
        {
            fileContainer[i] = Resources.Load(files[i], typeof(AudioClip)) as AudioClip;
        }

        soundLibrary.Add(key, fileContainer);
    }
}
