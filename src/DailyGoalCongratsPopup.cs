/*
 * Shows a popup congratulating the player on reaching the stars daily goal, with a looping success
 * sound. Show creates the shared instance and opens it, unless it is already visible, in which
 * case the close callback runs at once. Opening starts the sound and requests the current status
 * asynchronously. Populate then picks a heading by how many times the goal was reached, records
 * the shown content variant and logs an analytics event. Disabling reports that variant as hidden
 * and disposes the sound, and closing runs the stored callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

using Debug = UnityEngine.Debug;

public class DailyGoalCongratsPopup : AnimatedMenuPage<DailyGoalCongratsPopup>
{
    [SerializeField]
    private DailyGoalDial dailyGoalDial;
    [SerializeField]
    private UnityEngine.UI.Text heading;
    [SerializeField]
    private Switch optingSwitch;

    /// <summary>
    /// Highest reach count with its own heading: Awake pads the heading list so indices up to this
    /// value minus one exist.
    /// </summary>
    public const int TimesGoalReachedForBonus = 6;
    private int? contentVariant;
    private readonly static List<string> headingTexts = new List<string>
    {
        "Congratulations! You’ve reached your daily goal",
        "Excellent, you’ve doubled your daily goal – keep it up!",
        "Wow, you’ve just tripled your daily goal – great job!",
        "Wow, that’s a lot of stars – awesome playing!",
    };

    private Song.SongType songType;
    private System.Action callback;

    private NativeAudioClip loop;

    /// <summary>
    /// The switch being on means opted out, so its value is stored inverted as the enabled setting.
    /// </summary>
    public void OnOpting(bool value)
    {
        GameSettingsMenuPage.IsDailyGoalPopupEnabled.Value = !value;
    }

    protected override void Awake()
    {
        base.Awake();

        const int lastVariantIndex = 3;
        var index = lastVariantIndex;
        // Appends copies of the fourth heading, indices 4 and 5, so the assignment to index 5
        // below has a slot to write into.
        for (; index < 5; index++)
        {
            headingTexts.Add(headingTexts[lastVariantIndex]);
        }
        
        headingTexts[5] = $"Better slow down there {(ProfileManager.CurrentInstrument == Instrument.Voice ? "Mozart" : "Hendrix")}, we’re running out of stars!";
        
        // Shows the switch as on when the popup is disabled, matching the inversion in OnOpting.
        optingSwitch.SetValueSilent(!GameSettingsMenuPage.IsDailyGoalPopupEnabled.Value, true);
    }

    private void OnDisable()
    {
        // Only set once Populate has run, so a popup closed before its status arrived reports
        // nothing.
        if (contentVariant != null)
        {
            ContentTracking.OnContentHidden(ContentId.DailyGoalReached, contentVariant.Value);
        }
        
        NativeHelpers.SafeDispose(ref loop);
    }

    public static void Show(Song.SongType type, System.Action onClosed = null)
    {
        CreateInstance();
        Instance.ShowInstance(type, onClosed);
    }

    private void ShowInstance(Song.SongType type, System.Action onClosed)
    {
        // An already open popup drops the new request but still runs its callback, so the caller
        // waiting on close is not left hanging.
        if (Visible.Value)
        {
            if (onClosed != null)
            {
                onClosed();
            }

            return;
        }

        songType = type;
        callback = onClosed;

        Open();
    }

    protected override void Open()
    {
        base.Open();

        loop = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_SuccessLoop);
        loop.Play(PrivarenSettings.SoundEffectVolume, true, true);

        // A late status does not reach a destroyed popup.
        DailyGoalManager.Get(DailyGoalType.Stars, log =>
        {
            if (this != null)
            {
                Populate(log.Current);
            }
        });
    }

    protected override void Close()
    {
        base.Close();

        if (callback != null)
        {
            callback();
        }
    }


    private void Populate(DailyGoal status)
    {
        // A zero count leaves the heading, dial, tracking and analytics untouched.
        if (status.TimesReached == 0)
        {
            Debug.LogWarning("[DailyGoalCongratsPopup] Attempting to congratulate for a goal that has not been reached!");
            return;
        }

        // Example: TimesReached 2 gives variant 2 and heading index 1, the doubled message;
        // TimesReached 9 clamps to 6 and uses index 5.
        contentVariant = Mathf.Clamp(status.TimesReached, 1, TimesGoalReachedForBonus);
        heading.text = headingTexts[contentVariant.Value - 1];

        ContentTracking.OnContentShown(ContentId.DailyGoalReached, contentVariant.Value, null);

        dailyGoalDial.Initialize(status.Count, status.Goal);

        AnalyticsService.LogEvent("Daily Goal Completed",
        new Dictionary<string, object>
        {
            { "Goal Type", (int)songType },
            { "Daily Goal Completed Times", status.TimesReached },
        }, true, false);
    }
}
