/*
 * A settings page. Open registers info hints. OnEnable refreshes every switch and list from stored
 * preferences, and on standalone builds it follows the fullscreen and resolution preferences until
 * the page is disabled. It also polls the HTTP cache size twice a second. Toggle handlers write
 * straight back to PersistentPreferences. OnDisable stops the poll and saves PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using BestHTTP.Caching;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsMenuPage : TopMenuPage<GameSettingsMenuPage>
{
    public ScrollList instrumentList;
    
    public GameObject resolutionRow;
    public ScrollList resolutionList;
    public Text resolutionLabel;
    
    public ScrollList colorBlindnessList;
    public Text colorBlindnessLabel;
    
    public GameObject fullscreenRow;
    public Switch fullscreenSwitch;
    
    public GameObject preChordSongTrainerRow;
    public Switch preChordSongTrainerSwitch;

    public GameObject noteDurationVisualisationRow;
    public Switch noteDurationVisualisationSwitch;

    public GameObject leftHandedRow;
    public Switch leftHandedSwitch;
    
    public GameObject mirroredRow;
    public Switch mirroredSwitch;
    
    public GameObject voiceInstrumentButton;
    
    /// <summary>
    /// Static stored flag under the key "DailyGoalPopupEnabled", defaulting to true, so other code
    /// can read it without this page.
    /// </summary>
    public static readonly FlaggedValue<bool> IsDailyGoalPopupEnabled = new FlaggedValue<bool>("DailyGoalPopupEnabled", true);
    [SerializeField] 
    Switch dailyGoalPopupOptingSwitch;
    
    [Header("Hint triggers (i)")]
    [SerializeField] Selectable presongChordTrainerHintTrigger;
    [SerializeField] Selectable colorBlindModeHintTrigger;

    public Text cacheStatusText;

    /// <summary>
    /// The cache-size poll. It is disposed before being recreated in OnEnable and again in
    /// OnDisable, so only one runs at a time.
    /// </summary>
    IDisposable cacheSubscription;
    
    protected override void Open()
    {
        base.Open();
        OpenPlayPageCounter.OpenPlayPage("Game");
        
        RockerInputHints.Hint(presongChordTrainerHintTrigger,
            "<b>Pre-song chord trainers</b> help you rehearse the chords in songs for " +
            "guitar and ukulele before starting to play the song.",
            HintSide.Right, false, false, 0f, null);

        RockerInputHints.Hint(colorBlindModeHintTrigger,
            "<b>Colorblind mode</b> changes the gameplay colors to be better suited " +
            "for colorblind people.",
            HintSide.Right, false, false, 0f, null);
    }

    void OnEnable()
    {
        // If the instrument has changed, the voice instrument button should not be shown even if premium is on
        UpdateUI();

        // Resolutions
        if (PlatformDefines.Standalone)
        {
            // CombineLatest emits once both preferences have a value and again on each change.
            // TakeUntilDisable ends the stream when the page is disabled, so each enable builds a
            // fresh one.
            PersistentPreferences.FullscreenEnabled
                .CombineLatest(PersistentPreferences.FullscreenResolution, (fullscreenEnabled, resolution) => new {Fullscreen = fullscreenEnabled, Resolution = resolution})
                .TakeUntilDisable(this)
                .Subscribe(data =>
                {
                    fullscreenSwitch.Value = data.Fullscreen;
                    resolutionRow.SetActive(data.Fullscreen);
                    if (data.Fullscreen)
                    {
                        // Keys are labels such as "1920x1080", each mapped to an action that
                        // stores that resolution. ToDictionary needs each label to be unique.
                        var dictionary = PersistentPreferences.GetAvailableResolutions().ToDictionary(ResolutionString, (resolution) => (Action)(() => SetResolution(resolution)));
                        var selectedResolutionString = ResolutionString(data.Resolution);
                        
                        resolutionList.PopulateList(dictionary, selectedResolutionString, null);
                        resolutionLabel.text = selectedResolutionString;
                    }
                });
        }
        else
        {
            resolutionRow.SetActive(false);
            fullscreenRow.SetActive(false);
        }

        Disposable.SafeDispose(ref cacheSubscription);
        // The timer fires at once and then every 0.5 seconds. DistinctUntilChanged only rewrites
        // the label when the size changes.
        cacheSubscription = Observable.Timer(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(.5))
            .Select(t => HTTPCacheService.GetCacheSize())
            .DistinctUntilChanged()
            .Select(cacheSize => string.Format(FileSizeFormatProvider.Instance, "Song data cache ({0:fs0} used)", cacheSize))
            .SubscribeToText(cacheStatusText);
    }

    void OnDisable()
    {
        Disposable.SafeDispose(ref cacheSubscription);
        // Flushes preference changes made on this page to storage.
        PlayerPrefs.Save();
    }

    void UpdateUI()
    {
        if (PlatformDefines.VoicePlatforms)
        {
            // Only voice platforms touch this button. It is shown only when a profile exists and
            // premium access is allowed.
            voiceInstrumentButton.SetActive(ProfileManager.Instance.Current != null && Features.Premium.AllowAccess);
        }
        
        UpdateInstrumentSelection();
        
        UpdatePreSongChordTrainerSwitch();
        UpdateDurationSwitch();
        UpdateLeftHandedSwitch();
        UpdateMirroredSwitch();
        UpdateColorBlindnessList();

        dailyGoalPopupOptingSwitch.SetValueSilent(IsDailyGoalPopupEnabled.Value, true);
    }

    public void SelectInstrument(string instrumentName)
    {
        // UpdateInstrumentSelection is passed as the completion callback, so the highlighted item
        // refreshes after the switch finishes.
        ProfileManager.Instance.SwitchInstrument(InstrumentEx.Parse(instrumentName), UpdateInstrumentSelection);
    }

    void UpdateInstrumentSelection()
    {
        instrumentList.InitializeExistingItems();
        instrumentList.SelectItem(ProfileManager.CurrentInstrument.DisplayString()); 
    }

    public void ClearCache()
    {
        // Clears the HTTP disk cache and both in-memory caches, songs and images.
        HTTPCacheService.BeginClear();
        ClearRuntimeCaches();
    }

    public static void ClearRuntimeCaches()
    {
        RuntimeSongCache.Clear();
        RuntimeImageCache.Clear();
    }

    void SetResolution(Resolution resolution)
    {
        PersistentPreferences.SetResolution(resolution);
    }
    
    public void ToggleFullscreen(bool fullscreen)
    {
        PersistentPreferences.ToggleFullscreen(fullscreen);
    }
    
    public void TogglePreSongChordTrainer(bool presongChordTrainer)
    {
        PersistentPreferences.PreSongChordTrainer = presongChordTrainer;
    }
    
    public void ToggleDurationVisualization(bool durationVisualization)
    {
        PersistentPreferences.NoteDurationVisualization.Value = durationVisualization;
    }
    
    public void ToggleLeftHandedMode(bool leftHandedMode)
    {
        PersistentPreferences.LeftHandedMode.Value = leftHandedMode;
    }
    
    public void ToggleMirroredMode(bool mirroredMode)
    {
        PersistentPreferences.MirroredMode = mirroredMode;
    }

    public void OnDailyGoalPopupOpting(bool isEnabled)
    {
        IsDailyGoalPopupEnabled.Value = isEnabled;
    }

    void UpdatePreSongChordTrainerSwitch()
    {
        preChordSongTrainerRow.SetActive(ProfileManager.CurrentInstrument.IsValidForChordTrainer());
        preChordSongTrainerSwitch.Value = PersistentPreferences.PreSongChordTrainer;
    }

    void UpdateDurationSwitch()
    {
        noteDurationVisualisationSwitch.Value = PersistentPreferences.NoteDurationVisualization.Value;
    }

    void UpdateLeftHandedSwitch()
    {
        leftHandedRow.SetActive(ProfileManager.CurrentInstrument.IsPluckedStringInstrument());
        
        leftHandedSwitch.Value = PersistentPreferences.LeftHandedMode.Value;
    }

    void UpdateMirroredSwitch()
    {
        // Only show mirrored row if instrument mode, and if dev mode
        if (!ProfileManager.CurrentInstrument.IsPluckedStringInstrument() || !PersistentPreferences.DevelopmentMode)
        {
            // This method only ever hides the row. It stays hidden unless the instrument is
            // plucked-string and development mode is on.
            mirroredRow.SetActive(false);
        }
        
        mirroredSwitch.Value = PersistentPreferences.MirroredMode;
    }

    void SetColorBlindness(PersistentPreferences.ColorBlindnessType mode)
    {
        PersistentPreferences.SetColorBlindnessMode(mode);
        colorBlindnessLabel.text = mode.ToString();
    }

    void UpdateColorBlindnessList()
    {
        if (ProfileManager.CurrentInstrument != Instrument.Voice)
        {
            var dictionary = new Dictionary<string, System.Action>();

            // Builds one list entry per enum value, each with its own action. The foreach variable
            // is captured per iteration, so each action sets its own mode.
            foreach (PersistentPreferences.ColorBlindnessType colorBlindnessMode in System.Enum.GetValues(typeof(PersistentPreferences.ColorBlindnessType)))
            {
                dictionary.Add(colorBlindnessMode.ToString(), () => SetColorBlindness(colorBlindnessMode));
            }

            var currentColorBlindnessMode = PersistentPreferences.ColorBlindnessMode.ToString();
            colorBlindnessList.PopulateList(dictionary, currentColorBlindnessMode, null);
        }
        else
        {
            // For voice, the whole parent row holding the list is hidden.
            colorBlindnessList.transform.parent.gameObject.SetActive(false);
        }
    }

    static string ResolutionString(Resolution resolution)
    {
        // Example: 1280 by 720 gives "1280x720". The same text serves as list key and label.
        return resolution.width + "x" + resolution.height;
    }
}
