/*
 * Holds app-wide settings as static members. Most are read and written straight through
 * PlayerPrefs under fixed keys, some per profile by appending the current profile's id (and, for
 * the last mission, the instrument). Volume, resolution, fullscreen, note-duration display and
 * input calibration are also cached in static fields. LoadFromPlayerPrefs copies stored values
 * into those caches and pushes volume into the audio engine, so until it runs they hold their
 * initial values. The API address picks the website and socket addresses, and several members
 * reach AudioEngine.Instance, AppSettings.PlayerSynth or the ProfileManager singleton, which must
 * exist when they are used.
 */
using UnityEngine;

public class PrivarenSettings
{
    /// <summary>
    /// Top of the master volume range; the volumeMaster setter maps its 0..1 input onto 0..0.95.
    /// </summary>
    public const float MaxVolume = 0.95f;

    private const string SelectedResolutionKey = "SelectedResolution";

    private const string SelectedFullscreenKey = "SelectedFullscreen";

    private const string SelectedNoteDurationVisualisationKey = "SelectedNoteDurationVisualisation";

    /// <summary>
    /// The Linux default resolution accepts only aspect ratios from 1.59 to 1.8: 1920x1080 (1.78)
    /// passes and 1280x1024 (1.25) does not.
    /// </summary>
    private const float MinAspectRatio = 1.59f;

    private const float MaxAspectRatio = 1.8f;

    /// <summary>
    /// On Linux a candidate must be strictly wider than this, so a width of exactly 1000 is
    /// rejected.
    /// </summary>
    private const int MinPreferredWidth = 1000;

    private const int DefaultWidth = 1024;

    private const int DefaultHeight = 640;

    /// <summary>
    /// Together with the three bounds below, any width or height outside 500..5000 by 300..3000 is
    /// replaced by 1024x640.
    /// </summary>
    private const int MinWidth = 500;

    private const int MaxWidth = 5000;

    private const int MinHeight = 300;

    private const int MaxHeight = 3000;

    private const string IsFirstTimePlayKey = "isFirstTimePlay";

    private const string IsAutomaticMidiEnabledKey = "isAutomaticMidiEnabled";

    /// <summary>
    /// Holds the already scaled value, so its starting 0.95 matches an input of 1.
    /// </summary>
    private static float _volumeMaster = 0.95f;

    public static bool leftHandMode = false;

    private static bool _developmentMode = false;

    /// <summary>
    /// Stays empty until SetResolution runs.
    /// </summary>
    private static string _currentResolution = string.Empty;

    private static bool _currentFullscreen = false;

    private static bool _currentNoteDurationVisualization = true;

    private const string AudioEngineSettingsKey = "audioEngineSettings";

    private const string DailyGoalRedDotKey = "DailyGoalRedDotShown";

    private const string MidiSensitivityKey = "midiSensitivity";

    private const string IsFirstTimePlayFindNoteKey = "isFirstTimePlayFindNote";

    private const string IsFirstTimeSongsEntryKey = "isFirstTimeSongsEntry";

    /// <summary>
    /// Raised only when DevelopmentMode actually changes value, and it receives the new value.
    /// </summary>
    public static PrivarenSettings.ValueChangedHandler<bool> OnDevelopmentModeChanged;

    public const float SynthAmplitudeVelocityTracking = 70f;

    public const float SynthVolume = 2.5f;

    private static float _userInputGain;

    private const string InputLevelMaxKey = "inputLevelMax";

    private const string InputLevelMinKey = "inputLevelMin";

    private const string LastCalibratedDeviceKey = "lastCalibratedDevice";

    private static float _userInputNoiseFloor;

    /// <summary>
    /// Maps the stored sensitivity name to the value sent to the synth: 0.2 for Low and 0.8 for
    /// High. Both enum members are present, so the lookup in GetMidiSensitivityValue finds a key
    /// for either.
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<PrivarenSettings.MidiSensitivity, float> midiSensitivities = new System.Collections.Generic.Dictionary<PrivarenSettings.MidiSensitivity, float>
    {
        {
            PrivarenSettings.MidiSensitivity.Low,
            0.2f
        },
        {
            PrivarenSettings.MidiSensitivity.High,
            0.8f
        }
    };

    /// <summary>
    /// Starts at the build's configured API URL (the api_url setting that ApiAddresses reads). Assigning
    /// ApiAddress at runtime also changes WebSiteAddress, WebSocketAddress and IsUsingProductionApi.
    /// </summary>
    private static string _apiAddress = ApiAddresses.ApiAddress;

    /// <summary>
    /// IsUsingProductionApi tests for an exact match with this string.
    /// </summary>
    private static string ProductionApiAddress = "https://api.privaren.example";

    public static float volumeMaster
    {
        get
        {
            return PrivarenSettings._volumeMaster;
        }
        set
        {
            // Reading returns the scaled value, so feeding it back scales again: set 1 and read
            // 0.95; set 0.95 and read 0.9025.
            float volume = Mathf.Clamp(value * MaxVolume, 0f, MaxVolume);
            AudioEngine.Instance.MasterVolume = volume;
            PrivarenSettings._volumeMaster = volume;
        }
    }

    /// <summary>
    /// The volume sound effects play at, 0..1. It is kept for the session only.
    /// </summary>
    public static float SoundEffectVolume { get; set; } = 1f;

    public static bool DevelopmentMode
    {
        get
        {
            return PrivarenSettings._developmentMode;
        }
        set
        {
            // Assigning the current value is ignored, so listeners hear only real changes.
            if (PrivarenSettings._developmentMode != value)
            {
                PrivarenSettings._developmentMode = value;
                if (PrivarenSettings.OnDevelopmentModeChanged != null)
                {
                    PrivarenSettings.OnDevelopmentModeChanged(PrivarenSettings._developmentMode);
                }
            }
        }
    }

    public static bool CheatModeWithPerfectScores { get; set; }

    public static string CurrentResolution
    {
        get
        {
            return PrivarenSettings._currentResolution;
        }
    }

    public static bool CurrentFullscreen
    {
        get
        {
            return PrivarenSettings._currentFullscreen;
        }
    }

    private const string MirroredModeKey = "SelectedMirroredMode";

    /// <summary>
    /// Whether the fretboard is shown as in a mirror (as the player sees it facing the screen),
    /// kept in PlayerPrefs. Bass and ukulele always read false.
    /// </summary>
    public static bool MirroredMode
    {
        get
        {
            // For bass and ukulele the stored flag is ignored on read, though the setter still
            // stores it.
            if (ProfileManager.CurrentInstrument == Instrument.Bass || ProfileManager.CurrentInstrument == Instrument.Ukulele)
            {
                return false;
            }
            return PlayerPrefs.GetInt(MirroredModeKey, 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(MirroredModeKey, value ? 1 : 0);
        }
    }

    public static bool CurrentNoteDurationVisualization
    {
        get
        {
            return PrivarenSettings._currentNoteDurationVisualization;
        }
    }

    public static string WebSiteAddress
    {
        get
        {
            // Substring tests run in this order: an address containing 'devapi' gets the dev site,
            // one containing 'stagingapi' gets the staging site, and any other address gets the
            // main site.
            if (PrivarenSettings._apiAddress.Contains("devapi"))
            {
                return "https://dev.privaren.example";
            }
            if (PrivarenSettings._apiAddress.Contains("stagingapi"))
            {
                return "https://staging.privaren.example";
            }
            return "https://app.privaren.example";
        }
    }

    public static string ApiAddress
    {
        get
        {
            return PrivarenSettings._apiAddress;
        }
        set
        {
            // No checks are made here; the website, socket and production values are recomputed
            // from this field on every read.
            PrivarenSettings._apiAddress = value;
        }
    }

    public static bool IsUsingProductionApi
    {
        get
        {
            // Plain string equality, so any difference in case or a trailing slash counts as not
            // production.
            return PrivarenSettings._apiAddress == PrivarenSettings.ProductionApiAddress;
        }
    }

    public static string WebSocketAddress
    {
        get
        {
            if (PrivarenSettings.IsUsingProductionApi)
            {
                return "wss://sock.privaren.example:5051";
            }
            // Lowercases first and looks only for 'staging', so it matches more addresses than the
            // 'stagingapi' test in WebSiteAddress; any other non-production address gets the dev
            // socket.
            if (PrivarenSettings.ApiAddress.ToLower().Contains("staging"))
            {
                return "wss://stagingsock.privaren.example:5051";
            }
            return "wss://devsock.privaren.example:5051";
        }
    }

    public static float UserInputGain
    {
        get
        {
            return PrivarenSettings._userInputGain;
        }
        set
        {
            // Recomputed on every set: calibration counts only if the stored device name equals
            // the input device selected right now.
            PrivarenSettings.HasCalibratedInput = (PrivarenSettings.LastCalibratedDevice == AudioEngine.Instance.SelectedInputDevice());
            // On a device mismatch the gain becomes 1 whatever was passed, and that 1 is what gets
            // stored under the gain key.
            PrivarenSettings._userInputGain = (PrivarenSettings.HasCalibratedInput ? value : 1f);
            PlayerPrefs.SetFloat("inputLevelMax", PrivarenSettings._userInputGain);
        }
    }

    public static float UserInputNoiseFloor
    {
        get
        {
            return PrivarenSettings._userInputNoiseFloor;
        }
        set
        {
            // Unlike the gain, the noise floor is stored as given, without the device check.
            PrivarenSettings._userInputNoiseFloor = value;
            PlayerPrefs.SetFloat("inputLevelMin", value);
        }
    }

    public static bool HasCalibratedInput { get; private set; }

    public static string LastCalibratedDevice
    {
        get
        {
            return PlayerPrefs.GetString("lastCalibratedDevice", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("lastCalibratedDevice", value);
        }
    }

    public static void LoadFromPlayerPrefs()
    {
        // Any exception stops the remaining steps and is only logged; steps already done keep
        // their effect.
        try
        {
            // The current cached volume serves as the default, and the value read then goes
            // through the scaling setter.
            PrivarenSettings.volumeMaster = PlayerPrefs.GetFloat("volumeMaster", PrivarenSettings.volumeMaster);
            // A missing key means the display is on; the call below writes the flag, so the key
            // exists after the first load.
            PrivarenSettings._currentNoteDurationVisualization = (!PlayerPrefs.HasKey("SelectedNoteDurationVisualisation") || PlayerPrefs.GetInt("SelectedNoteDurationVisualisation") == 1);
            PrivarenSettings.SetNoteDurationVisualization(PrivarenSettings._currentNoteDurationVisualization);
            // Needs AudioEngine.Instance, because the gain setter compares the stored calibrated
            // device with the selected input device.
            PrivarenSettings.UserInputGain = PlayerPrefs.GetFloat("inputLevelMax", 1f);
            // Defaults to 1 when nothing is stored.
            PrivarenSettings.UserInputNoiseFloor = PlayerPrefs.GetFloat("inputLevelMin", 1f);
            // The finger and note colours take the stored colour-blindness mode.
            KeyboardFingerColor.CacheCurrentColorBlindnessMode();
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("Failed to initialize PrivarenSettings from PlayerPrefs: " + ex);
        }
    }

    public static string SoundCloudClientId
    {
        get
        {
            return "YOUR_SOUNDCLOUD_CLIENT_ID";
        }
    }

    public static string SoundCloudClientSecret
    {
        get
        {
            return "YOUR_SOUNDCLOUD_CLIENT_SECRET";
        }
    }

    public static string CloudFrontBaseUrl
    {
        get
        {
            return "https://cdn.privaren.example";
        }
    }

    public static string TaskCoverImagesAddress
    {
        get
        {
            return PrivarenSettings.CloudFrontBaseUrl + "/task-cover-images/";
        }
    }

    public static float GetMidiSensitivityValue()
    {
        // The stored string is converted by StringExtensions.ToEnum with High passed as the
        // default, then looked up in midiSensitivities.
        PrivarenSettings.MidiSensitivity enumString = StringExtensions.ToEnum<PrivarenSettings.MidiSensitivity>(PrivarenSettings.GetMidiSensitivity(), PrivarenSettings.MidiSensitivity.High);
        return PrivarenSettings.midiSensitivities[enumString];
    }

    public static string GetMidiSensitivity()
    {
        // Stored as the enum name, with 'High' returned when unset.
        return PlayerPrefs.GetString("midiSensitivity", PrivarenSettings.MidiSensitivity.High.ToString());
    }

    public static void SetMidiSensitivity(string sensitivity)
    {
        // The string is stored as given; the synth then receives the value re-read through
        // GetMidiSensitivityValue.
        PlayerPrefs.SetString("midiSensitivity", sensitivity);
        AppSettings.PlayerSynth.DoWithSynth(synth => synth.SetSensitivity(PrivarenSettings.GetMidiSensitivityValue()));
    }

    public static bool ApplySavedResolution()
    {
        // GetDefaultResolution runs even when a saved value exists, because the default argument
        // is evaluated before the call.
        string resolution = PlayerPrefs.GetString(SelectedResolutionKey, PrivarenSettings.GetDefaultResolution());
        int savedFullscreen = PlayerPrefs.GetInt(SelectedFullscreenKey, 0);
        if (!PrivarenSettings.GetAvailableResolutions().Contains(resolution))
        {
            resolution = PrivarenSettings.GetDefaultResolution();
        }
        // An empty choice applies nothing and reports false.
        if (string.IsNullOrEmpty(resolution))
        {
            return false;
        }
        // The saved fullscreen flag counts as fullscreen only when it is 1.
        PrivarenSettings.SetResolution(resolution, savedFullscreen == 1);
        return true;
    }

    public static System.Collections.Generic.List<string> GetAvailableResolutions()
    {
        return new System.Collections.Generic.List<string>();
    }

    public static string GetDefaultResolution()
    {
        Resolution[] resolutions = Screen.resolutions;
        Resolution resolution = default(Resolution);
        if (PlatformDefines.StandaloneLinux)
        {
            float aspectRatio = 0f;
            System.Collections.Generic.List<Resolution> candidates = new System.Collections.Generic.List<Resolution>();
            foreach (Resolution res in Screen.resolutions)
            {
                if (res.width > MinPreferredWidth)
                {
                    // 1920x1080 is wider than 1000 and has a ratio of 1.78, so it becomes a
                    // candidate; 1024x768 (1.33) does not.
                    aspectRatio = (float)res.width / (float)res.height;
                    if (aspectRatio >= MinAspectRatio && aspectRatio <= MaxAspectRatio)
                    {
                        candidates.Add(res);
                    }
                }
            }
            if (candidates.Count > 0)
            {
                // Takes the middle candidate: 5 candidates give index 2, and 4 candidates also
                // give index 2.
                resolution = candidates[Mathf.Clamp(candidates.Count / 2, 0, candidates.Count - 1)];
            }
            else
            {
                resolution = Screen.resolutions[Mathf.Clamp(Screen.resolutions.Length / 2, 0, Screen.resolutions.Length - 1)];
            }
            // An out-of-range pick falls back to 1024x640.
            if (resolution.width < 500 || resolution.width > 5000 || resolution.height < 300 || resolution.height > 3000)
            {
                resolution.width = 1024;
                resolution.height = 640;
                Debug.Log("Force change resolution to " + 1024 + "x" + 640);
            }
            return resolution.width + "x" + resolution.height;
        }
        if (PlatformDefines.StandaloneOSX)
        {
            // A last entry 2880 wide gives a limit of 1440, so the widest entry strictly narrower
            // than 1440 is chosen; a last entry 1920 wide keeps the limit at 1920.
            int referenceWidth = resolutions[resolutions.Length - 1].width;
            int widthLimit = (referenceWidth >= 2304) ? (referenceWidth / 2) : referenceWidth;
            resolution = resolutions[0];
            for (int j = 0; j < resolutions.Length; j++)
            {
                // Only a strictly wider entry replaces the choice, so among equal widths the first
                // one found stays; if nothing beats entry 0, it is kept.
                if (resolutions[j].width > resolution.width && resolutions[j].width < widthLimit)
                {
                    resolution = resolutions[j];
                }
            }
        }
        else
        {
            // Other platforms take the middle entry, e.g. index 4 of 9.
            resolution = resolutions[Mathf.Clamp(resolutions.Length / 2, 0, resolutions.Length - 1)];
        }
        return resolution.width + "x" + resolution.height;
    }

    public static void SetResolution(string resolution, bool fullscreen)
    {
        Debug.Log("Setting resolution to " + resolution);
        // Expects 'WIDTHxHEIGHT' split at the first 'x', so '1280x800' gives 1280 and 800. A
        // string with no 'x' makes Substring throw, and non-digit parts make Convert.ToInt32
        // throw.
        int separatorIndex = resolution.IndexOf("x");
        int width = System.Convert.ToInt32(resolution.Substring(0, separatorIndex));
        int height = System.Convert.ToInt32(resolution.Substring(separatorIndex + 1));
        if (width < MinWidth || width > MaxWidth || height < MinHeight || height > MaxHeight)
        {
            width = DefaultWidth;
            height = DefaultHeight;
            Debug.Log("Force change resolution to " + 1024 + "x" + 640);
        }
        // The requested string is cached and saved even when the bounds forced 1024x640, so
        // CurrentResolution can differ from the applied size.
        PrivarenSettings._currentResolution = resolution;
        PrivarenSettings._currentFullscreen = fullscreen;
        PlayerPrefs.SetString(SelectedResolutionKey, resolution);
        PlayerPrefs.SetInt(SelectedFullscreenKey, fullscreen ? 1 : 0);
        Screen.SetResolution(width, height, fullscreen);
    }

    public static void SetNoteDurationVisualization(bool enabled)
    {
        PrivarenSettings._currentNoteDurationVisualization = enabled;
        PlayerPrefs.SetInt("SelectedNoteDurationVisualisation", enabled ? 1 : 0);
    }

    public static bool IsFirstTimePlay
    {
        get
        {
            // Stored inverted: an absent key or 0 means first time, so setting true writes 0; Save
            // flushes at once.
            return PlayerPrefs.GetInt("isFirstTimePlay", 0) == 0;
        }
        set
        {
            PlayerPrefs.SetInt("isFirstTimePlay", value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    public static bool IsFirstTimePlayFindNoteMinigame
    {
        get
        {
            return PlayerPrefs.GetInt("isFirstTimePlayFindNote", 0) == 0;
        }
        set
        {
            PlayerPrefs.SetInt("isFirstTimePlayFindNote", value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Where the voice gameplay shows the lyrics (LyricsModeSwitcher switches it); karaoke until the
    /// player switches.
    /// </summary>
    public static VoiceLyricsMode VoiceKaraokeLyricsMode
    {
        get { return (VoiceLyricsMode)PlayerPrefs.GetInt("voiceLyricsMode", (int)VoiceLyricsMode.Karaoke); }
        set { PlayerPrefs.SetInt("voiceLyricsMode", (int)value); }
    }

    /// <summary>
    /// The singer's calibrated range; until a calibration is saved it is the whole MIDI range.
    /// </summary>
    public static int VoiceLowestMidiValue
    {
        get { return PlayerPrefs.GetInt("voiceLowestMidiValue", 0); }
        set { PlayerPrefs.SetInt("voiceLowestMidiValue", value); }
    }

    public static int VoiceHighestMidiValue
    {
        get { return PlayerPrefs.GetInt("voiceHighestMidiValue", 127); }
        set { PlayerPrefs.SetInt("voiceHighestMidiValue", value); }
    }

    public static bool IsFirstVoiceCalibrationDone
    {
        get { return PlayerPrefs.GetInt("isFirstVoiceCalibrationDone", 0) != 0; }
        set { PlayerPrefs.SetInt("isFirstVoiceCalibrationDone", value ? 1 : 0); }
    }

    public static bool IsFirstTimeSongsEntry
    {
        get
        {
            return PlayerPrefs.GetInt("isFirstTimeSongsEntry", 0) == 0;
        }
        set
        {
            PlayerPrefs.SetInt("isFirstTimeSongsEntry", value ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Appends a new GUID as the 'f' query parameter on each call, so every returned URL differs.
    /// </summary>
    public static string AddCacheBuster(string url)
    {
        return url + "?f=" + System.Guid.NewGuid();
    }

    public static bool IsOptionEnabled()
    {
        return false;
    }

    public static bool IsAutomaticMidiEnabled
    {
        get
        {
            // Derived, not stored: true exactly when MIDI is supported and the instrument is
            // piano.
            if (MidiDeviceManager.SupportsMidi && ProfileManager.CurrentInstrument == Instrument.Piano)
            {
                return true;
            }
            return false;
        }
        private set
        {
            if (MidiDeviceManager.SupportsMidi && ProfileManager.CurrentInstrument == Instrument.Piano)
            {
                // Under the same condition the synth is enabled or disabled; otherwise the call
                // does nothing.
                AppSettings.PlayerSynth.DoWithSynth(synth => synth.SetEnabled(value));
            }
        }
    }

    public static string LastMissionClicked
    {
        get
        {
            // GetString returns an empty string when no mission is stored for this profile and
            // instrument.
            return PlayerPrefs.GetString(PrivarenSettings.LastMissionKey);
        }
        set
        {
            PlayerPrefs.SetString(PrivarenSettings.LastMissionKey, value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Whether the player has opened the catalog of daily activity goals; until then the goal dial
    /// shows a hint. Kept under "WasDailyGoalCatalogAccessed".
    /// </summary>
    public static bool WasDailyGoalCatalogAccessed
    {
        get
        {
            return PlayerPrefs.GetInt("WasDailyGoalCatalogAccessed", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("WasDailyGoalCatalogAccessed", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private static string LastMissionKey
    {
        get
        {
            // The key joins the profile id and the instrument, so each pair keeps its own last
            // mission; reading it needs a current profile.
            return "lastMissionClicked_" + SingletonBehaviour<ProfileManager>.Instance.Current.Id + "_" + InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
        }
    }

    public static string AudioEngineSettings
    {
        get
        {
            return PlayerPrefs.GetString("audioEngineSettings");
        }
        set
        {
            PlayerPrefs.SetString("audioEngineSettings", value);
        }
    }

    public static bool? ShowRedDotForSongs
    {
        get
        {
            // Null means the value was never written for this profile, which lets callers tell
            // unset from false.
            if (PlayerPrefs.HasKey(PrivarenSettings.SongsRedDotKey))
            {
                return new bool?(PlayerPrefs.GetInt(PrivarenSettings.SongsRedDotKey, 0) == 1);
            }
            return null;
        }
        set
        {
            // Null is stored as 0, so after assigning null the getter reads false, not null.
            PlayerPrefs.SetInt(PrivarenSettings.SongsRedDotKey, (value != null && value.Value) ? 1 : 0);
        }
    }

    public static string SongsRedDotKey
    {
        get
        {
            return "ShowRedDotForSongs_" + SingletonBehaviour<ProfileManager>.Instance.Current.Id;
        }
    }

    public static bool? ShowRedDotForChallenges
    {
        get
        {
            if (PlayerPrefs.HasKey(PrivarenSettings.ChallengesRedDotKey))
            {
                return new bool?(PlayerPrefs.GetInt(PrivarenSettings.ChallengesRedDotKey, 0) == 1);
            }
            return null;
        }
        set
        {
            PlayerPrefs.SetInt(PrivarenSettings.ChallengesRedDotKey, (value != null && value.Value) ? 1 : 0);
        }
    }

    public static string ChallengesRedDotKey
    {
        get
        {
            return "ShowRedDotForChallenges_" + SingletonBehaviour<ProfileManager>.Instance.Current.Id;
        }
    }

    public static bool ShowRedDotForDailyGoal
    {
        get
        {
            // The dot shows until it is set false, because an absent key reads as 1.
            return PlayerPrefs.GetInt("DailyGoalRedDotShown", 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("DailyGoalRedDotShown", value ? 1 : 0);
        }
    }

    public static int CurrentLessonNumber
    {
        get
        {
            // Reads 0 when nothing is stored for this profile.
            return PlayerPrefs.GetInt(PrivarenSettings.CurrentLessonNumberKey);
        }
        set
        {
            PlayerPrefs.SetInt(PrivarenSettings.CurrentLessonNumberKey, value);
        }
    }

    private static string CurrentLessonNumberKey
    {
        get
        {
            return "CurrentLessonIndex_" + SingletonBehaviour<ProfileManager>.Instance.Current.Id;
        }
    }

    public static void SaveProfileDate(string key, System.DateTime date)
    {
        // Key and profile id are joined with no separator, and the date is written with
        // DateTime.ToString in the current culture.
        PlayerPrefs.SetString(key + ProfileManager.CurrentProfileId, date.ToString());
    }

    public static System.DateTime LoadProfileDate(string key)
    {
        string @string = PlayerPrefs.GetString(key + ProfileManager.CurrentProfileId, string.Empty);
        if (string.IsNullOrEmpty(@string))
        {
            // No stored date reads as DateTime.MinValue.
            return System.DateTime.MinValue;
        }
        // Parses with the current culture, so it matches what SaveProfileDate wrote only while the
        // culture is unchanged.
        return System.Convert.ToDateTime(@string);
    }

    /// <summary>
    /// Ratio thresholds in 0..1, ascending within the skill-test limits and within the song star
    /// limits.
    /// </summary>
    public class ScoreLimits
    {
        public const float SkilltestRatioPracticeNeeded = 0.3f;

        public const float SkilltestRatioAlmostThere = 0.5f;

        public const float SkilltestRatioPassed = 0.6f;

        public const float SkilltestRatioSuggestNext = 0.85f;

        public const float SongCompletionTwoStarsLimit = 0.67f;

        public const float SongCompletionThreeStarsLimit = 0.8f;
    }

    public delegate void ValueChangedHandler<T>(T value);

    public enum MidiSensitivity
    {
        Low,
        High
    }

    public enum ColorBlindness
    {
        Off,
        Protanopia,
        Deuteranopia,
        Tritanopia
    }

    /// <summary>
    /// Kept under 'ColorBlindnessPrefKey', with Off as the default.
    /// </summary>
    private static readonly PlayerPref<ColorBlindness> colorBlindness = new PlayerPref<ColorBlindness>("ColorBlindnessPrefKey", ColorBlindness.Off);

    /// <summary>
    /// The colour-blindness mode the finger and note colours follow; kept in PlayerPrefs.
    /// </summary>
    public static ColorBlindness ColorBlindnessMode
    {
        get { return colorBlindness.Value; }
        // Re-caches the mode in KeyboardFingerColor after each store.
        set { colorBlindness.Value = value; KeyboardFingerColor.CacheCurrentColorBlindnessMode(); }
    }

    /// <summary>Whether the push toggle's first switch-on (and its delayed refresh) is still to come.</summary>
    public static bool IsFirstTimePushToggling
    {
        // An absent key reads as 1, so this is true until it is set false.
        get { return PlayerPrefs.GetInt("IsFirstTimePushToggling", 1) == 1; }
        set { PlayerPrefs.SetInt("IsFirstTimePushToggling", value ? 1 : 0); }
    }
}
