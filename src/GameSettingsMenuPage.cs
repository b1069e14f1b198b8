/*
 * Settings page for instrument, screen resolution, fullscreen, note-duration display and the HTTP
 * cache. OnEnable refreshes every control from current settings and starts a half-second poll of
 * the cache size that writes a label; OnDisable stops the poll and saves PlayerPrefs. Resolution
 * and fullscreen rows exist only on standalone builds and are hidden elsewhere. Each change is
 * passed to PrivarenSettings together with the other, unchanged value.
 */
using System;
using BestHTTP;
using BestHTTP.Caching;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsMenuPage : TopMenuPage<GameSettingsMenuPage>
{
    /// <summary>
    /// Subscription of the cache-size poll; it is disposed and replaced on each enable, so only one
    /// poll runs.
    /// </summary>
    IDisposable cacheSubscription;

    public ScrollList instrumentList;

    public GameObject resolutionRow;
    public ScrollList resolutionList;
    public Text resolutionLabel;

    public GameObject fullscreenRow;
    public Switch fullscreenSwitch;

    public GameObject noteDurationVisualisationRow;
    public Switch noteDurationVisualisationSwitch;
    public GameObject voiceInstrumentButton;

    public Text cacheStatusText;

    /// <summary>Whether the popup for a reached daily goal is shown; stored under "DailyGoalPopupEnabled", on by default.</summary>
    public static readonly PlayerPref<bool> IsDailyGoalPopupEnabled = new PlayerPref<bool>("DailyGoalPopupEnabled", true);
      
    protected override void Open()
    {
        base.Open();
        AnalyticsOld.SettingsOpened("Game");
    }

    private void OnEnable()
    {
        UpdateUI();

        Disposable.SafeDispose(ref cacheSubscription);
        // Polls at once and then every 0.5 s; DistinctUntilChanged rewrites the label only when
        // the byte count changes, so the effect of ClearCache appears on the first tick after the
        // size changes.
        cacheSubscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(0.5))
            .Select(_ => HTTPCacheService.GetCacheSize())
            .DistinctUntilChanged()
            .Select(size => string.Format(FileSizeFormatProvider.Instance, "Song data cache ({0:fs0} used)", size))
            .SubscribeToText(cacheStatusText);
    }

    void OnDisable()
    {
        Disposable.SafeDispose(ref cacheSubscription);
        PlayerPrefs.Save();
    }

    void UpdateUI()
    {
        // Only admins get the voice instrument button.
        voiceInstrumentButton.SetActive(ProfileManager.Instance.Current != null && ProfileManager.Instance.Current.IsAdmin);
        UpdateInstrumentSelection();
        UpdateResolutionList();
        UpdateFullscreenSwitch();
        UpdateDurationSwitch();
    }

    public void SelectInstrument(string instrument)
    {
        // UpdateInstrumentSelection runs as the callback after the switch, so the list reflects
        // the instrument then current.
        ProfileManager.Instance.SwitchInstrument(InstrumentEx.Parse(instrument), UpdateInstrumentSelection);
    }

    void UpdateInstrumentSelection()
    {
        instrumentList.InitializeExistingItems();
        instrumentList.SelectItem(InstrumentEx.DisplayString(ProfileManager.CurrentInstrument));
    }

    public void ClearCache()
    {
        HTTPCacheService.BeginClear();
    }

    void SetResolution(string resolution)
    {
        PrivarenSettings.SetResolution(resolution, PrivarenSettings.CurrentFullscreen);
        resolutionLabel.text = resolution;
    }

    void UpdateResolutionList()
    {
        if (PlatformDefines.Standalone)
        {
            var options = new System.Collections.Generic.Dictionary<string, System.Action>();

            foreach (var resolution in PrivarenSettings.GetAvailableResolutions())
            {
                // Each lambda captures its own loop variable; keys must be unique, since
                // Dictionary.Add throws on a duplicate resolution string.
                options.Add(resolution, () => SetResolution(resolution));
            }

            resolutionList.PopulateList(options, PrivarenSettings.CurrentResolution);
            resolutionLabel.text = PrivarenSettings.CurrentResolution;
        }
        else
        {
            resolutionRow.SetActive(false);
        }
    }

    public void ToggleFullscreen(bool isOn)
    {
        // Keeps the current resolution and changes only the fullscreen flag; SetResolution does
        // the reverse.
        PrivarenSettings.SetResolution(PrivarenSettings.CurrentResolution, isOn);
    }

    public void ToggleDurationVisualization(bool isOn)
    {
        PrivarenSettings.SetNoteDurationVisualization(isOn);
    }

    void UpdateFullscreenSwitch()
    {
        if (PlatformDefines.Standalone)
        {
            fullscreenSwitch.Value = PrivarenSettings.CurrentFullscreen;
        }
        else
        {
            fullscreenRow.SetActive(false);
        }
    }

    void UpdateDurationSwitch()
    {
        // Piano uses its own feature toggle and every other instrument uses the guitar toggle;
        // with Keys selected, a disabled guitar toggle hides the row.
        if (ProfileManager.CurrentInstrument == Instrument.Piano && !FeatureToggles.NoteDurationVisualisationOnPiano.IsEnabled ||
            ProfileManager.CurrentInstrument != Instrument.Piano && !FeatureToggles.NoteDurationVisualisationOnGuitar.IsEnabled)
        {
            noteDurationVisualisationRow.SetActive(false);
        }
        else
        {
            noteDurationVisualisationRow.SetActive(true);
            noteDurationVisualisationSwitch.Value = PrivarenSettings.CurrentNoteDurationVisualization;
        }
    }
}
