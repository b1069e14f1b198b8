/*
 * Holds the game's settings in one static class and stores nearly all of them in PlayerPrefs,
 * either directly or through PersistentPref and PlayerPref wrappers. Many keys are scoped to the
 * current profile, and some also to the instrument, by SelectedProfileSpecificKey, so these values
 * read from ProfileManager's current state at the moment of access. The static constructor builds
 * two BehaviorSubjects for fullscreen resolution and mode. On standalone builds it also polls
 * Screen.fullScreen every frame, so that a fullscreen toggle re-applies or shrinks the resolution
 * and saves the new mode. Initialize must run once at startup to load volume and input
 * calibration, migrate old keys and push the colour-blindness mode to the colour users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public static class PrivarenSettings
{
    /// <summary>
    /// Newer Android devices have crashed when playing game at 100 % volume.
    /// Due to possible clipping issue, limit the volume to 95 % level by default.
    /// </summary>
    public const float MaxVolume = 0.95f;

    /// <summary>
    /// Cached value that has already been scaled by the setter, so the getter returns what was
    /// actually sent to the audio engine.
    /// </summary>
    private static float m_masterVolume = MaxVolume;
    private static readonly PersistentPref<float> m_soundEffectVolume = new PersistentPref<float>("SoundEffectVolume", 1f);
    private static bool m_developmentMode;

    /// <summary>
    /// Raised only when DevelopmentMode actually changes value, never on a repeated assignment of
    /// the same value.
    /// </summary>
    public static ValueChangedHandler<bool> OnDevelopmentModeChanged;

    /// <summary>
    /// Only this class reads it, so it must be assigned before SetMidiSensitivity is called.
    /// </summary>
    internal static PlayerSynthProxy PlayerSynth { private get; set; }

    public static float MasterVolume
    {
        get
        {
            return m_masterVolume;
        }

        set
        {
            // On mobile the input is ignored and the volume is pinned to MaxVolume. Elsewhere it
            // is scaled and clamped: 1.0 gives 0.95, 0.5 gives 0.475, and 2.0 clamps to 0.95.
            // Writing the getter's value back scales it again, so 0.95 becomes 0.9025.
            float volume = PlatformDefines.Mobile ? MaxVolume : Mathf.Clamp(value * MaxVolume, 0, MaxVolume);
            AudioEngine.Instance.MasterVolume = volume;
            m_masterVolume = volume;
        }
    }

    public static float SoundEffectVolume
    {
        get { return m_soundEffectVolume.Value; }
        set { m_soundEffectVolume.Value = value; }
    }

    public static bool DevelopmentMode
    {
        get
        {
            return m_developmentMode;
        }

        set
        {
            // The equality check keeps listeners from firing when the same value is assigned
            // again.
            if (m_developmentMode != value)
            {
                m_developmentMode = value;
                if (OnDevelopmentModeChanged != null)
                {
                    OnDevelopmentModeChanged(m_developmentMode);
                }
            }
        }
    }

    private static readonly PersistentPref<ColorBlindness> m_colorBlindness = new PersistentPref<ColorBlindness>("ColorBlindnessPrefKey", ColorBlindness.Off);
    public static ColorBlindness ColorBlindnessMode
    {
        get
        {
            // If ProfileManager is not initialized yet, default color to off
            if (ProfileManager.Instance == null)
            {
                return ColorBlindness.Off;
            }

            // Ukulele always reads as Off, whatever is stored.
            return ProfileManager.CurrentInstrument == global::Instrument.Ukulele ? ColorBlindness.Off : m_colorBlindness.Value;
        }
        // Private, so outside code changes the mode through SetColorBlindnessMode, which also
        // refreshes the colour users. With a Ukulele selected, Off is stored in place of the
        // requested mode.
        private set
        {
            // If ProfileManager is not initialized yet, do not set the value.
            if (ProfileManager.Instance == null)
                return;

            m_colorBlindness.Value = ProfileManager.CurrentInstrument != global::Instrument.Ukulele ? value : ColorBlindness.Off;
        }
    }

    public static bool CheatModeWithPerfectScores { get; set; }

    /// <summary>
    /// Assigned in the static constructor. Calling OnNext on it applies the resolution and saves
    /// it; outside code only sees a read-only observable.
    /// </summary>
    private static readonly BehaviorSubject<Resolution> m_fullscreenResolution;
    public static IObservable<Resolution> FullscreenResolution { get { return m_fullscreenResolution.AsObservable(); } }

    private static readonly BehaviorSubject<bool> m_fullscreenEnabled;
    public static IObservable<bool> FullscreenEnabled { get { return m_fullscreenEnabled.AsObservable(); } }

    const string c_preSongChortTrainerKey = "PreSongChordTrainer";
    public static bool PreSongChordTrainer
    {
        get
        {
            // Stored per profile and per instrument, and on by default (1) until first set.
            return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_preSongChortTrainerKey, useInstrument: true), 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_preSongChortTrainerKey, useInstrument: true), value ? 1 : 0);
        }
    }

    const string c_noteDurationVisualisation = "SelectedNoteDurationVisualisation";
    public static readonly PersistentPref<bool> NoteDurationVisualization = new PersistentPref<bool>(c_noteDurationVisualisation, false);

    const string c_leftHanded = "SelectedLeftHandedMode";
    public static readonly PersistentPref<bool> LeftHandedMode = new PersistentPref<bool>(c_leftHanded, false);

    const string c_mirroredMode = "SelectedMirroredMode";
    static bool m_mirroredMode = false;
    public static bool MirroredMode
    {
        get
        {
            // Bass and Ukulele always read as false, while the stored flag is kept for other
            // instruments.
            bool shouldHide = ProfileManager.CurrentInstrument == global::Instrument.Bass ||
                              ProfileManager.CurrentInstrument == global::Instrument.Ukulele;
            if (shouldHide)
            {
                return false;
            }
            return m_mirroredMode;
        }

        set
        {
            // Outside development mode the flag is only cleared in memory and nothing is written
            // to PlayerPrefs.
            if (DevelopmentMode)
            {
                m_mirroredMode = value;
                PlayerPrefs.SetInt(c_mirroredMode, m_mirroredMode ? 1 : 0);
            }
            else
            {
                m_mirroredMode = false;
            }
        }
    }

    const string c_inputLevelMax = "inputLevelMax";
    const string c_inputLevelMin = "inputLevelMin";
    const string c_lastCalibratedDevice = "lastCalibratedDevice";

    static float m_userInputGain;
    static float m_userInputNoiseFloor;

    /// <summary>
    /// The value is cached in a static field and each set also writes it to PlayerPrefs. Initialize
    /// reloads the cache from the same key at startup.
    /// </summary>
    public static float UserInputGain
    {
        get
        {
            return m_userInputGain;
        }
        set
        {
            m_userInputGain = value;
            PlayerPrefs.SetFloat(c_inputLevelMax, value);
        }
    }

    public static float UserInputNoiseFloor
    {
        get
        {
            return m_userInputNoiseFloor;
        }
        set
        {
            m_userInputNoiseFloor = value;
            PlayerPrefs.SetFloat(c_inputLevelMin, value);
        }
    }

    /// <summary>
    /// Calibration counts only for the device it was done on; a changed input device, or a missing
    /// key (empty string), makes this false unless the selected device's name is also empty.
    /// </summary>
    public static bool HasCalibratedInput { get { return LastCalibratedDevice == AudioEngine.Instance.SelectedInputDevice(); } }

    public static string LastCalibratedDevice
    {
        get
        {
            return PlayerPrefs.GetString(c_lastCalibratedDevice, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(c_lastCalibratedDevice, value);
        }
    }

    static PrivarenSettings()
    {
        // Field initialisers have already run here, so DevelopmentMode is still false when
        // GetDefaultResolution computes the fallback.
        var selectedResolution = new PlayerPref<Resolution>("SelectedResolution", GetDefaultResolution());
        m_fullscreenResolution = new BehaviorSubject<Resolution>(selectedResolution.Value);
        // Skip(1) drops the value the BehaviorSubject replays on subscription, so startup neither
        // forces the saved resolution nor rewrites the pref. Each later OnNext switches to that
        // resolution in fullscreen and saves it.
        m_fullscreenResolution.Skip(1)
            .Subscribe(resolution => {
                Screen.SetResolution(resolution.width, resolution.height, true);
                selectedResolution.Value = resolution;
            }
        );

        var fullscreenMode = new PlayerPref<bool>("SelectedFullscreen", false);
        m_fullscreenEnabled = new BehaviorSubject<bool>(fullscreenMode.Value);
        // Only later OnNext calls are saved; the initial replay of the loaded value is skipped.
        m_fullscreenEnabled.Skip(1)
            .Subscribe(fullscreen => fullscreenMode.Value = fullscreen
        );

        if (PlatformDefines.Standalone)
        {
            // Applies the saved mode before the watcher subscribes. The watcher's Skip(1) then
            // ignores the first polled state and reacts only to toggles after that.
            Screen.fullScreen = m_fullscreenEnabled.Value;

            // Screen.fullScreen raises no event, so it is sampled every frame and
            // DistinctUntilChanged turns the samples into change notifications.
            Observable.EveryUpdate()
                .Select(frame => Screen.fullScreen)
                .DistinctUntilChanged()
                .Skip(1)
                .Subscribe(fullscreen =>
                {
                    Resolution currentResolution = m_fullscreenResolution.Value;
                    if (fullscreen)
                    {
                        // On entering fullscreen, the saved resolution is re-applied if it passes
                        // IsSupportedResolution; otherwise the platform default is used. Both
                        // paths go through SetResolution, which saves the result.
                        Resolution newResolution = IsSupportedResolution(currentResolution) ?
                                                   currentResolution :
                                                   GetDefaultResolution();
                        SetResolution(newResolution);
                    }
                    else
                    {
                        Resolution desktopResolution = Screen.currentResolution;
                        // On leaving fullscreen, the largest supported resolution that fits the
                        // desktop is picked, since Screen.resolutions is treated as ordered
                        // smallest to largest. At least one resolution must fit, or Last throws.
                        // The window shrinks only when the saved resolution exceeds it, and the
                        // saved resolution itself stays unchanged.
                        Resolution preferableResolution = GetSupportedResolutions().Last(resolution => resolution.height <= desktopResolution.height &&
                                                                                         resolution.width <= desktopResolution.width);
                        if (currentResolution.width > preferableResolution.width ||
                            currentResolution.height > preferableResolution.height)
                        {
                            Screen.SetResolution(preferableResolution.width, preferableResolution.height, false);
                        }
                    }
                    // Publishing the new mode makes the subscription above save it.
                    m_fullscreenEnabled.OnNext(fullscreen);
                });
        }
    }

    /// <summary>
    /// Must run once, before the settings are read. An exception from any step is logged as a
    /// warning and the remaining steps are skipped.
    /// </summary>
    public static void Initialize()
    {
        try
        {
            // Load from player prefs as soon as possible
            MasterVolume = PlayerPrefs.GetFloat("volumeMaster", MasterVolume);
            UserInputGain = PlayerPrefs.GetFloat(c_inputLevelMax, 1f);
            UserInputNoiseFloor = PlayerPrefs.GetFloat(c_inputLevelMin, 1f);

            MigrateOldPlayerPrefs();
            // Re-assigns the current mode so the colour changers pick it up; before ProfileManager
            // exists, this passes Off and the setter ignores it.
            SetColorBlindnessMode(ColorBlindnessMode);
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogWarning("Failed to initialize PrivarenSettings from PlayerPrefs: " + e);
        }
    }

    /// <summary>
    /// Each block runs only while its key exists. It copies the stored value into the pref wrapper
    /// and then deletes the key, so later calls find nothing to migrate.
    /// </summary>
    private static void MigrateOldPlayerPrefs()
    {
        if (PlayerPrefs.HasKey(c_noteDurationVisualisation))
        {
            bool oldValue = PlayerPrefs.GetInt(c_noteDurationVisualisation) != 0;
            NoteDurationVisualization.Value = oldValue;

            PlayerPrefs.DeleteKey(c_noteDurationVisualisation);
        }

        if (PlayerPrefs.HasKey(c_leftHanded))
        {
            bool oldValue = PlayerPrefs.GetInt(c_leftHanded) != 0;
            LeftHandedMode.Value = oldValue;

            PlayerPrefs.DeleteKey(c_leftHanded);
        }

        if (PlayerPrefs.HasKey(c_colorBlindness))
        {
            // Enum.Parse throws on a string that does not name a ColorBlindness member. Initialize
            // catches that, and the key is then left in place.
            ColorBlindness oldValue = (ColorBlindness)Enum.Parse(typeof(ColorBlindness), PlayerPrefs.GetString(c_colorBlindness));
            ColorBlindnessMode = oldValue;

            PlayerPrefs.DeleteKey(c_colorBlindness);
        }
    }

    const string c_midiSensitivity = "midiSensitivity";

    public const float SynthAmplitudeVelocityTracking = 70f;
    public const float SynthVolume = 1f;

    public enum MidiSensitivity
    {
        Low,
        High
    }

    public static readonly Dictionary<MidiSensitivity, float> MidiSensitivities =
        new Dictionary<MidiSensitivity, float>() { { MidiSensitivity.Low, 0.2f }, { MidiSensitivity.High, 0.8f } };

    public static float GetMidiSensitivity()
    {
        // A missing or unparsable setting falls back to High, so the default result is 0.8, and
        // "Low" gives 0.2.
        var key = GetMidiSensitivitySetting().ToEnum(MidiSensitivity.High);
        return MidiSensitivities[key];
    }

    public static string GetMidiSensitivitySetting()
    {
        return PlayerPrefs.GetString(c_midiSensitivity, MidiSensitivity.High.ToString());
    }

    public static void SetMidiSensitivity(string sensitivity)
    {
        // The raw string is stored unvalidated; the new sensitivity is then pushed straight to the
        // synth.
        PlayerPrefs.SetString(c_midiSensitivity, sensitivity);
        PlayerSynth.DoWithSynth(synth => synth.SetSensitivity(GetMidiSensitivity()));
    }

    public enum ColorBlindness
    {
        Off,
        Protanopia,
        Deuteranopia,
        Tritanopia
    }

    #region Resolution selection

    public static List<Resolution> GetSupportedResolutions()
    {
        // Starts from every screen resolution that passes IsSupportedResolution, which filters
        // only on Linux.
        List<Resolution> resolutions = new List<Resolution>(Screen.resolutions.Where(IsSupportedResolution));
        if (PlatformDefines.StandaloneLinux)
        {
            if (resolutions.Count == 0)
            {
                // If nothing passes the Linux filter, the middle mode is used as the only choice:
                // with five modes that is index 2.
                resolutions.Add(Screen.resolutions[Mathf.Clamp(Screen.resolutions.Length / 2, 0, Screen.resolutions.Length - 1)]);
            }
        }
        else if (PlatformDefines.Standalone)
        {
            // In development mode, extra test sizes are derived from the second-to-last mode. For
            // 1280x1024 (ratio 1.25) it adds 1280x720, and for 1920x1080 it adds 1440x1080.
            if (DevelopmentMode && Screen.resolutions.Length > 1)
            {
                Resolution currentResolution = Screen.resolutions[Screen.resolutions.Length - 2];
                float ratio = (float)currentResolution.width / currentResolution.height;
                if (ratio < 16f / 9f)
                {
                    resolutions.Add(new Resolution() { width = currentResolution.width, height = (int)(currentResolution.width * 9 / 16f) });
                }
                if (ratio > 4f / 3f)
                {
                    resolutions.Add(new Resolution() { width = (int)(currentResolution.height * 4 / 3f), height = currentResolution.height });
                }
            }
        }
        return resolutions;
    }

    private static bool IsSupportedResolution(Resolution resolution)
    {
        if (PlatformDefines.StandaloneLinux)
        {
            float ratio = resolution.width / (float)resolution.height;
            // Linux accepts only modes wider than 1000 pixels with a ratio between 1.59 and 1.8.
            // 1920x1200 (1.6) and 1920x1080 (1.78) pass; 1280x1024 (1.25) fails.
            return resolution.width > 1000 && ratio >= 1.59f && ratio <= 1.8f;
        }
        return true;
    }

    private static Resolution GetDefaultResolution()
    {
        List<Resolution> resolutions = GetSupportedResolutions();
        if (PlatformDefines.StandaloneLinux)
        {
            // Prefers the largest supported mode, then the largest mode overall. Anything outside
            // 500–5000 by 300–3000 pixels is replaced with 1024x640.
            Resolution result = resolutions.Count > 0 ? resolutions.Last() : Screen.resolutions.Last();
            if (result.width < 500 || result.width > 5000 || result.height < 300 || result.height > 3000)
            {
                result.width = 1024;
                result.height = 640;
                Debug.Log("Force change resolution to " + 1024 + "x" + 640);
            }
            return result;
        }
        else
        {
            // LastOrDefault returns a default Resolution when the list is empty, rather than
            // throwing.
            return resolutions.LastOrDefault();
        }
    }

    public static void SetFullscreen(bool fullscreen)
    {
        // On standalone builds the per-frame watcher in the static constructor notices this change
        // and then updates the resolution and the saved mode.
        Screen.fullScreen = fullscreen;
    }

    public static void SetResolution(Resolution resolution)
    {
        Debug.Log("Setting resolution to " + resolution);
        // Force default value if previous saved resolution is not valid.
        if (PlatformDefines.StandaloneLinux && resolution.width < 500 ||
            resolution.width > 5000 || resolution.height < 300 || resolution.height > 3000)
        {
            resolution.width = 1024;
            resolution.height = 640;
            Debug.Log("Force change resolution to " + 1024 + "x" + 640);
        }
        // Feeds the subscription from the static constructor, which switches to this resolution in
        // fullscreen and saves it as the selected one.
        m_fullscreenResolution.OnNext(resolution);
    }

    #endregion

    #region Local settings

    const string c_firstTimePlayDoneKey = "isFirstTimePlay";
    public static bool IsFirstTimePlay
    {
        // Stored inverted: a missing key or 0 means first time. Assigning true writes 0 and
        // assigning false writes 1. Each of these first-time flags saves PlayerPrefs immediately.
        get { return PlayerPrefs.GetInt(c_firstTimePlayDoneKey, 0) == 0; }
        set
        {
            PlayerPrefs.SetInt(c_firstTimePlayDoneKey, value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    const string c_isFirstTimeEnterPractice = "firstTimeEnterPractice";
    public static bool IsFirstTimeEnterPractice
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_isFirstTimeEnterPractice), 0) == 0; }
        set
        {
            PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_isFirstTimeEnterPractice), value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    const string c_isFirstTimePlayFindNoteKey = "isFirstTimePlayFindNote";
    public static bool IsFirstTimePlayFindNoteMinigame
    {
        get { return PlayerPrefs.GetInt(c_isFirstTimePlayFindNoteKey, 0) == 0; }
        set
        {
            PlayerPrefs.SetInt(c_isFirstTimePlayFindNoteKey, value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    const string c_isFirstTimeSongsEntryKey = "isFirstTimeSongsEntry";
    public static bool IsFirstTimeSongsEntry
    {
        get { return PlayerPrefs.GetInt(c_isFirstTimeSongsEntryKey, 0) == 0; }
        set
        {
            PlayerPrefs.SetInt(c_isFirstTimeSongsEntryKey, value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    const string c_isFirstTimeWithTopSearch = "isFirstTimeTopSearch";
    public static bool IsFirstTimeWithTopSearch
    {
        get { return PlayerPrefs.GetInt(c_isFirstTimeWithTopSearch, 0) == 0; }
        set
        {
            PlayerPrefs.SetInt(c_isFirstTimeWithTopSearch, value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    const string c_lastMissionClicked = "lastMissionClicked";
    public static string LastMissionClicked
    {
        get
        {
            return PlayerPrefs.GetString(SelectedProfileSpecificKey(c_lastMissionClicked, useInstrument: true));
        }
        set
        {
            PlayerPrefs.SetString(SelectedProfileSpecificKey(c_lastMissionClicked, useInstrument: true), value);
            PlayerPrefs.Save();
        }
    }

    const string c_AudioEngineSetings = "audioEngineSettings";
    public static string AudioEngineSettings
    {
        get
        {
            return PlayerPrefs.GetString(c_AudioEngineSetings);
        }

        set
        {
            PlayerPrefs.SetString(c_AudioEngineSetings, value);
        }
    }

    /// <summary>
    /// Builds keys such as "CurrentLessonIndex_7" for profile 7. With useInstrument, the
    /// instrument's ApiString is appended as a third part, so values differ per profile and per
    /// instrument.
    /// </summary>
    static string SelectedProfileSpecificKey(string key, bool useInstrument = false)
    {
        return useInstrument
            ? string.Format("{0}_{1}_{2}", key, ProfileManager.CurrentProfileId, ProfileManager.CurrentInstrument.ApiString())
            : string.Format("{0}_{1}", key, ProfileManager.CurrentProfileId);
    }

    #endregion

    #region Profile and other specific settings

    const string c_showRedDotForSongs = "ShowRedDotForSongs";
    public static bool? ShowRedDotForSongs
    {
        get
        {
            var key = SelectedProfileSpecificKey(c_showRedDotForSongs);
            // Three states: a missing key reads as null, so callers can tell "never set" apart
            // from false.
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) == 1 : (bool?)null;
        }
        set
        {
            // Assigning null writes 0, so later reads return false rather than null.
            PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_showRedDotForSongs), (value.HasValue && value.Value) ? 1 : 0);
        }
    }

    const string c_showRedDotForChallenges = "ShowRedDotForChallenges";
    public static bool? ShowRedDotForChallenges
    {
        get
        {
            var key = SelectedProfileSpecificKey(c_showRedDotForChallenges);
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) == 1 : (bool?)null;
        }
        set
        {
            PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_showRedDotForChallenges), (value.HasValue && value.Value) ? 1 : 0);
        }
    }

    const string c_showRedDotForProfileActivity = "DailyGoalRedDotShown";
    public static bool ShouldShowRedDotForProfileActivity
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_showRedDotForProfileActivity, useInstrument: true), 1) == 1; }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_showRedDotForProfileActivity, useInstrument: true), value ? 1 : 0); }
    }

    const string DAILY_GOAL_TYPE_KEY_PREFIX = "DailyGoalType";
    public static DailyGoalType DailyGoalType
    {
        // A missing key reads as 0 cast to DailyGoalType.
        get { return (DailyGoalType)PlayerPrefs.GetInt(SelectedProfileSpecificKey(DAILY_GOAL_TYPE_KEY_PREFIX, useInstrument: true)); }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(DAILY_GOAL_TYPE_KEY_PREFIX, useInstrument: true), (int)value); }
    }

    const string c_currentLessonIndexKey = "CurrentLessonIndex";
    public static int CurrentLessonNumber
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_currentLessonIndexKey)); }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_currentLessonIndexKey), value); }
    }

    const string c_isWeeklyChallengeIntroducedKey = "IsIntroducedToWC";
    public static bool IsWeeklyChallengeIntroduced
    {
        get { return PlayerPrefs.GetInt(c_isWeeklyChallengeIntroducedKey, 0) != 0; }
        set { PlayerPrefs.SetInt(c_isWeeklyChallengeIntroducedKey, value ? 1 : 0); }
    }

    const string c_isDailyLessonIntroducedKey = "IsDailyLessonIntroduced";
    public static bool IsDailyLessonIntroduced
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_isDailyLessonIntroducedKey, useInstrument: true), 0) != 0; }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_isDailyLessonIntroducedKey, useInstrument: true), value ? 1 : 0); }
    }

    const string c_isChordChartIntroduced = "IsChordChartIntroduced";
    public static bool IsChordChartIntroduced
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_isChordChartIntroduced), 0) != 0; }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_isChordChartIntroduced), value ? 1 : 0); }
    }

    const string c_voiceLowestMidiValueKey = "voiceLowestMidiValue";
    public static int VoiceLowestMidiValue
    {
        get { return PlayerPrefs.GetInt(c_voiceLowestMidiValueKey, 0); }
        set { PlayerPrefs.SetInt(c_voiceLowestMidiValueKey, value); }
    }

    const string c_voiceHighestMidiValueKey = "voiceHighestMidiValue";
    public static int VoiceHighestMidiValue
    {
        // The default range 0–127 spans the full MIDI note range until calibration narrows it.
        get { return PlayerPrefs.GetInt(c_voiceHighestMidiValueKey, 127); }
        set { PlayerPrefs.SetInt(c_voiceHighestMidiValueKey, value); }
    }

    const string c_voiceKaraokeLyricsMode = "voiceKaraokeLyricsMode";
    public static KaraokeLyricsMode VoiceKaraokeLyricsMode
    {
        get
        {
            // Stored as a flag rather than the enum value. A missing key reads as RapidFire, and
            // any value other than RapidFire is saved as Line.
            bool rapidFireMode = PlayerPrefs.GetInt(c_voiceKaraokeLyricsMode, 1) != 0;
            return rapidFireMode ? KaraokeLyricsMode.RapidFire : KaraokeLyricsMode.Line;
        }
        set
        {
            bool rapidFireMode = value == KaraokeLyricsMode.RapidFire;
            int rapidFireModeValue = rapidFireMode ? 1 : 0;
            PlayerPrefs.SetInt(c_voiceKaraokeLyricsMode, rapidFireModeValue);
        }
    }

    /// <summary>
    /// Built once at type initialisation, so the key differs per bundle name.
    /// </summary>
    static readonly string IsYouTubeBufferWarningShownAlreadyKey = "IsYouTubeBufferWarningShownAlready_" + AppStoreSettings.GetBundleName();
    public static bool IsYouTubeBufferWarningShownAlready
    {
        get { return PlayerPrefs.GetInt(IsYouTubeBufferWarningShownAlreadyKey, 0) == 1; }
        set { PlayerPrefs.SetInt(IsYouTubeBufferWarningShownAlreadyKey, value ? 1 : 0); }
    }

    const string c_dailyLoginTimeKey = "DailyLoginChallengeShown";
    public static DateTime LastTimeDailyLoginChallengeShown
    {
        get { return LoadDateTime(SelectedProfileSpecificKey(c_dailyLoginTimeKey, useInstrument: true)); }
        set { SaveDateTime(SelectedProfileSpecificKey(c_dailyLoginTimeKey, useInstrument: true), value); }
    }

    const string c_lastPushPermissionTime = "LastPushPermissionTime";
    public static DateTime LastPushPermissionTime
    {
        get { return LoadDateTime(SelectedProfileSpecificKey(c_lastPushPermissionTime)); }
        set { SaveDateTime(SelectedProfileSpecificKey(c_lastPushPermissionTime), value); }
    }

    const string c_pushPermissionCount = "PushPermissionAskedCount";
    public static int PushPermissionCount
    {
        get { return PlayerPrefs.GetInt(SelectedProfileSpecificKey(c_pushPermissionCount)); }
        set { PlayerPrefs.SetInt(SelectedProfileSpecificKey(c_pushPermissionCount), value); }
    }

    const string c_firstTimePushToggling = "IsFirstTimePushToggling";
    public static bool IsFirstTimePushToggling
    {
        get { return PlayerPrefs.GetInt(c_firstTimePushToggling, 1) == 1; }
        set { PlayerPrefs.SetInt(c_firstTimePushToggling, value ? 1 : 0); }
    }

    public static void SaveDateTime(string key, DateTime time)
    {
        PlayerPrefs.SetString(key, time.ToString());
    }

    public static DateTime LoadDateTime(string key)
    {
        string serializedTime = PlayerPrefs.GetString(key, string.Empty);
        // A missing or empty entry reads as DateTime.MinValue, which makes the "last shown" times
        // look infinitely old.
        return string.IsNullOrEmpty(serializedTime) ? DateTime.MinValue : Convert.ToDateTime(serializedTime);
    }

    public static Uri GetUncachedUri(string url)
    {
        // A fresh GUID in "N" form (32 hex digits) is appended as the query value c on each call,
        // so every request gets a distinct URL. A null or empty url returns null.
        return string.IsNullOrEmpty(url) ? null : new Uri(string.Format("{0}?c={1}", url, Guid.NewGuid().ToString("N")));
    }

    #endregion

    #region Voice settings

    const string c_voiceCalibrationDone = "isFirstVoiceCalibrationDone";

    public static bool IsFirstVoiceCalibrationDone
    {
        get
        {
            return PlayerPrefs.GetInt(c_voiceCalibrationDone, 0) != 0;
        }

        set
        {
            PlayerPrefs.SetInt(c_voiceCalibrationDone, value ? 1 : 0);
        }
    }

    #endregion

    #region Color blindness mode

    const string c_colorBlindness = "ColorBlindnessPrefKey";

    /// <summary>
    /// Sets the stored mode, subject to the Ukulele and ProfileManager rules, then refreshes the
    /// components that colour themselves from it.
    /// </summary>
    public static void SetColorBlindnessMode(ColorBlindness mode)
    {
        ColorBlindnessMode = mode;
        ColorChanger.UpdateColors();
        ScoreMultiplierColorChanger.SetBackgroundColors();
        TutorialCanvasColorChanger.OnProfileChanged();
    }

    #endregion

    public delegate void ValueChangedHandler<T>(T value);

    /// <summary>
    /// Thresholds are fractions from 0 to 1. The skill-test levels rise from practice-needed (0.3)
    /// to suggest-next (0.85).
    /// </summary>
    public static class ScoreThresholds
    {
        public const float SkilltestRatioPracticeNeeded = 0.3f;
        public const float SkilltestRatioAlmostThere = 0.5f;
        public const float SkilltestRatioPassed = 0.6f;
        public const float SkilltestRatioSuggestNext = 0.85f;
        public const float SongCompletionTwoStarsLimit = 0.67f;
        public const float SongCompletionThreeStarsLimit = 0.8f;
    }
}
