/*
 * Drives FMOD audio from the scene and level state through one persistent instance. Awake keeps
 * the first instance, destroys any later copy and restores saved bus volumes, and
 * OnApplicationQuit saves them again. Each Update chooses ambience and music from the loading
 * scene, credits scene or level mode, lets an active AudioOverrideMarker mute or replace them, and
 * then starts, stops, swaps or re-parameterises the two emitters only where their current state
 * differs. Static helpers play one-shot sounds and read or set bus volumes by path.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Each bus volume is stored in PlayerPrefs under this prefix followed by the bus's FMOD path.
    /// </summary>
    private const string BusSettingPrefix = "LLM_AUDIO+";
    public static AudioManager Instance;

    [Header("Cloud")]
    public bool HasCloudAmbiance;
    public FmodEventParam CloudAmbianceParam;
    public bool HasCloudMusic;
    public EventReference CloudMusic;
    
    [Header("Title")]
    public EventReference TitleMusic;
    public FmodEventParam TitleAmbianceParam;
    public bool TitleHasAmbiance;

    [SerializeField]
    private StudioEventEmitter Speed2XAudioEvent;
    [SerializeField]
    private StudioEventEmitter Speed4XAudioEvent;

    public StudioEventEmitter AmbianceEmitter;
    public StudioEventEmitter MusicEmitter;

    public float DefaultAmbianceVolume = 0.3f;

    private bool _wasInCredits = false;
    /// <summary>
    /// Used in place of WorldMap when choosing audio, so the world map keeps the sounds of the mode
    /// stored here.
    /// </summary>
    public LevelManagerModes? LastMode;
    public string SfxBusName = "bus:/SFX";

    public AudioOverrideMarker Override { get; set; }
    
    public static bool IsMuted
    {
        get => RuntimeManager.IsMuted;
        set => RuntimeManager.MuteAllEvents(value);
    }
    

    private void Awake()
    {
        // The first instance wins. Any later copy, such as one from reloading a scene that
        // contains this object, destroys itself and never loads settings.
        if (Instance)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(this);
            Instance = this;
            
            LoadBusSettings();
        }
    }

    private void Update()
    {
        // A speed emitter is started or stopped only when its playing state disagrees with whether
        // CloudSpeed is approximately 2 or 4, so a steady speed makes no calls.
        var is2xSpeed = LevelEditor.Instance && Mathf.Approximately(LevelEditor.Instance.CloudSpeed, 2f);
        var is4xSpeed = LevelEditor.Instance && Mathf.Approximately(LevelEditor.Instance.CloudSpeed, 4f);
        var activeScene = SceneManager.GetActiveScene().name;
        if (Speed2XAudioEvent.IsPlaying() && !is2xSpeed)
            Speed2XAudioEvent.Stop();
        if (!Speed2XAudioEvent.IsPlaying() && is2xSpeed)
            Speed2XAudioEvent.Play();
        
        if (Speed4XAudioEvent.IsPlaying() && !is4xSpeed)
            Speed4XAudioEvent.Stop();
        if (!Speed4XAudioEvent.IsPlaying() && is4xSpeed)
            Speed4XAudioEvent.Play();

        // The level manager is read only when a LevelEditor exists; otherwise each choice below
        // falls to its no-level-manager case.
        var levelManager = LevelEditor.Instance ? LevelManager.Instance : null;
        
        var mode = levelManager != null ? levelManager.Mode : (LevelManagerModes?)null;
        mode = mode == LevelManagerModes.WorldMap ? LastMode : mode;
        
        var isLoadingScene = activeScene == "Loading";
        var isEndCredits = activeScene == "Credits";

        // The mute is written only when the credits state matches the previous frame's. After
        // entering or leaving credits it takes effect one frame later and is then reapplied every
        // frame.
        if (isEndCredits == _wasInCredits)
        {
            RuntimeManager.GetBus(SfxBusName).setMute(isEndCredits);
        }

        _wasInCredits = isEndCredits;

        // Guards run in order: the loading scene comes before credits, which comes before a
        // missing level manager or mode. Any mode without a case throws, and the three switches
        // below use the same order.
        FmodEventParam ambianceParamValue = mode switch {
            _ when isLoadingScene => TitleAmbianceParam,
            _ when isEndCredits => null,
            _ when levelManager == null => null,
            null => null,
            LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.AmbianceParameter,
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => CloudAmbianceParam,
            _ => throw new ArgumentOutOfRangeException()
        };

        var hasAmbiance = mode switch {
            _ when isLoadingScene => TitleHasAmbiance,
            _ when isEndCredits => false,
            _ when levelManager == null => false,
            null => false,
            LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.HasAmbiance,
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => HasCloudAmbiance,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        EventReference? musicEvent = mode switch {
            _ when isLoadingScene => TitleMusic,
            _ when isEndCredits => null,
            _ when levelManager == null => null,
            null => null,
            LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.Music,
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => CloudMusic,
            _ => throw new ArgumentOutOfRangeException()
        };

        // The loading scene always wants music, whatever TitleHasAmbiance says for ambience.
        var hasMusic = mode switch {
            _ when isLoadingScene => true,
            _ when isEndCredits => false,
            _ when levelManager == null => false,
            null => false,
            LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.HasMusic,
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => HasCloudMusic,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Only an override can supply a music parameter; without one, music keeps its event's
        // current parameters.
        FmodEventParam? musicParamValue = null;
        // Default keeps the scene's choice, Mute switches the sound off, and Override forces it on
        // with the marker's values.
        if (Override)
        {
            switch (Override.AmbienceOverride)
            {
                case TimelineSoundOverrides.Default:
                    break;
                case TimelineSoundOverrides.Mute:
                    hasAmbiance = false;
                    break;
                case TimelineSoundOverrides.Override:
                    hasAmbiance = true;
                    ambianceParamValue = Override.AmbianceParameter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (Override.MusicOverride)
            {
                case TimelineSoundOverrides.Default:
                    break;
                case TimelineSoundOverrides.Mute:
                    hasMusic = false;
                    break;
                case TimelineSoundOverrides.Override:
                    hasMusic = true;
                    musicEvent = Override.Music;
                    if (Override.UseMusicParam)
                        musicParamValue = Override.MusicParameter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        var isPlaying = MusicEmitter.IsPlaying();
        MusicEmitter.EventDescription.getID(out var id);

        // Compares the GUID of the emitter's loaded event with the wanted event; when no music is
        // wanted the two differ as well.
        var musicOverridden = id != musicEvent?.Guid;
        // Music counts as wanted only when an event exists, so each case below with hasMusic true
        // can cast musicEvent safely.
        hasMusic &= musicEvent != null;

        // For example, an overworld island with HasMusic and event X, while the emitter plays Y,
        // gives (true, true, true): stop Y, load X and play it. When nothing plays and nothing is
        // wanted, no case matches.
        switch ((isPlaying, hasMusic, musicOverridden))
        {
            case (true, true, false):
                if (musicParamValue != null)
                    MusicEmitter.EventInstance.setParameterByID(musicParamValue.ParamId, musicParamValue.Value);
                break;
            case (true, true, true):
                MusicEmitter.Stop();
                MusicEmitter.EventReference = (EventReference)musicEvent;
                // Lookup refreshes the emitter's event description, so next frame's GUID check
                // sees the new event and takes the no-change case.
                MusicEmitter.Lookup();
                MusicEmitter.Play();
                if (musicParamValue != null)
                    MusicEmitter.EventInstance.setParameterByID(musicParamValue.ParamId, musicParamValue.Value);
                break;
            case (true, false, _):
                MusicEmitter.Stop();
                break;
            // Reached whenever music is wanted but not playing, whichever event the emitter held
            // before.
            case (_, true, _):
                MusicEmitter.EventReference = (EventReference)musicEvent;
                MusicEmitter.Lookup();
                MusicEmitter.Play();
                if (musicParamValue != null)
                    MusicEmitter.EventInstance.setParameterByID(musicParamValue.ParamId, musicParamValue.Value);
                break;
        }
        
        
        var isAmbiencePlaying = AmbianceEmitter.IsPlaying();

        // The ambience emitter's event is never replaced; only its parameter selects the sound, so
        // a null parameter means no ambience.
        hasAmbiance &= ambianceParamValue != null;

        switch ((isAmbiencePlaying, hasAmbiance)) {
            case (true, true):
                AmbianceEmitter.EventInstance.setParameterByID(ambianceParamValue.ParamId, ambianceParamValue.Value);
                break;
            case (true, false):
                AmbianceEmitter.Stop();
                break;
            case (false, true):
                // The parameter is set right after Play, on the instance just started, and then
                // every frame while it plays.
                AmbianceEmitter.Play();
                AmbianceEmitter.EventInstance.setParameterByID(ambianceParamValue.ParamId, ambianceParamValue.Value);
                break;
        }
    }
    
    public static void PlaySound(EventReference evtRef, Component component)
    {
        if (!Instance) return;
        // Playing on the component's GameObject attaches the one-shot so it follows that object.
        PlaySound(evtRef, component.gameObject);
    }

    public static void PlaySound(EventReference evtRef, GameObject gameObject)
    {
        if (!Instance) return;
        RuntimeManager.PlayOneShotAttached(evtRef, gameObject);
    }

    public static void PlaySound(EventReference evtRef, Vector3 position)
    {
        if (!Instance) return;
        RuntimeManager.PlayOneShot(evtRef, position);
    }
    
    private void OnApplicationQuit()
    {
        SaveBusSettings();
    }
    
    private void LoadBusSettings()
    {
        RuntimeManager.StudioSystem.getBankList(out var banks);

        foreach (var bank in banks)
        {
            bank.getBusList(out var busses);
            if (busses == null) continue;

            foreach (var bus in busses)
            {
                bus.getPath(out var path);
                
                // Any bus whose path contains "ambiance" in any case, e.g. "bus:/Ambiance",
                // defaults to DefaultAmbianceVolume (0.3); all others default to full volume 1.
                float defaultValue = path.ToLower().Contains("ambiance") ? DefaultAmbianceVolume : 1;
                
                var vol = PlayerPrefs.GetFloat(BusSettingPrefix + path, defaultValue);
                SetBusVolume(path, vol);
            }
        }
    }

    private void SaveBusSettings()
    {
        RuntimeManager.StudioSystem.getBankList(out var banks);

        foreach (var bank in banks)
        {
            bank.getBusList(out var busses);
            if (busses == null) continue;

            foreach (var bus in busses)
            {
                bus.getPath(out var path);
                bus.getVolume(out var vol);
                
                // Saving every bus on quit lets LoadBusSettings restore the same volumes on the
                // next launch.
                PlayerPrefs.SetFloat(BusSettingPrefix + path, vol);
            }
        }
    }

    public float GetBusVolume(string busName)
    {
        var bus = RuntimeManager.GetBus(busName);
        bus.getVolume(out var volume);
        return volume;
    }

    public static void SetBusVolume(string busName, float volume)
    {
        var bus = RuntimeManager.GetBus(busName);
        bus.setVolume(volume);
    }

    /// <summary>
    /// Set the global sfx override marker to the one specified.
    /// </summary>
    public static void SetOverride(AudioOverrideMarker audioOverrideMarker)
    {
        // This requires an existing Instance, unlike the PlaySound helpers, which return early
        // without one.
        Instance.Override = audioOverrideMarker;
    }

    public static void CancelOverride(AudioOverrideMarker ovr)
    {
        // This clears the override only if the given marker is the current one, so a departing
        // older marker cannot cancel a newer override.
        if (Instance.Override == ovr) Instance.Override = null;
    }
}
