/*
 * Runs a guided, string-by-string tuning tutorial for the current instrument. StartTutorial
 * creates a host object and downloads a JSON array of per-instrument entries. The matching entry
 * supplies messages, voiceover keys and video URLs picked by skill level. After the intro video,
 * the tutorial page opens and all string buttons are hidden. Each string is then announced,
 * activated alone on the tuner, and awaited through TunerHistory.OnTunedString. After the last
 * string, or on skip or bad data, FinishTutorial unloads voiceovers, raises OnTuning(false) and
 * destroys the host.
 */
using System;
using System.Collections;
using BestHTTP;
using UniRx;
using UnityEngine;

public class TuningTutorial : SingletonBehaviour<TuningTutorial>
{
    [Serializable]
    private class TuningTutorialData
    {
        public Instrument Instrument { get; set; }

        public string[] Messages { get; set; }

        public string[] Voiceovers { get; set; }

        public string TuningVideo { get; set; }

        public string TuningVideoNewbie { get; set; }

        public string TuningVideoBeginner { get; set; }

        public string TuningVideoIntermediate { get; set; }

        public string TuningVideoAdvanced { get; set; }
    }

    private const string JsonUrl = "/onboarding/tuningTutorials.json";

    private TuningTutorialData tutorial;

    /// <summary>
    /// Index of the string being tuned. It is -1 before the first string, so the first
    /// TuneNextString advances it to 0.
    /// </summary>
    private int currentString = -1;

    /// <summary>
    /// String count of the instrument, set once the data passes validation. It bounds the loop that
    /// hides the buttons.
    /// </summary>
    private int stringCount;

    private SkillLevel skillLevel;

    /// <summary>
    /// Raised with a string index and whether that string's button should be shown.
    /// </summary>
    public static event Action<int, bool> OnStringButtonShowToggled;

    /// <summary>
    /// Raised with true when the first string starts and with false when the tutorial finishes.
    /// </summary>
    public static event Action<bool> OnTuning;

    private void Awake()
    {
        RegisterSingleton();
    }

    private void OnDestroy()
    {
        // Covers destruction in the middle of a string, when the tuned-string handler is still
        // registered.
        TunerHistory.OnTunedString -= HandleTunedString;
        UnregisterSingleton();
    }

    public static void StartTutorial(SkillLevel skillLevel)
    {
        // The host object is named after the type and parented under the menu manager. Awake
        // registers the singleton while AddComponent runs, before the download starts.
        string name = typeof(TuningTutorial).ToString();
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(MenuManager.Instance.transform);
        TuningTutorial tuningTutorial = gameObject.AddComponent<TuningTutorial>();
        tuningTutorial.DownloadTutorialData(skillLevel);
    }

    public void FinishTutorial(bool didTune)
    {
        if (didTune)
        {
            // On success the voiceovers are unloaded from the completion voiceover's callback
            // instead of at once. The host object itself is destroyed at the end of this method
            // either way.
            VoiceOverPlayer.Play(VoiceoverType.NewbieTuneComplete, UnloadVoiceovers);
            MenuPage<TuningTutorialMenuPage>.Instance.ShowContinueButton();
            CompleteTask();
        }
        else
        {
            UnloadVoiceovers();
        }
        if (TuningTutorial.OnTuning != null)
        {
            TuningTutorial.OnTuning(obj: false);
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }

    private void UnloadVoiceovers()
    {
        if (tutorial != null && tutorial.Voiceovers != null)
        {
            VoiceOverPlayer.UnloadKeys(tutorial.Voiceovers);
        }
    }

    private void DownloadTutorialData(SkillLevel skillLevel)
    {
        GenericWaitingScreen.StartWaiting(null, "Loading...");
        this.skillLevel = skillLevel;
        ApiRequest request = new ApiRequest(JsonUrl, HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl, true);
        request.Execute<TuningTutorialData[]>(OnDownloadTutorialDataFinished);
    }

    private void OnDownloadTutorialDataFinished(ApiResponse<TuningTutorialData[]> result)
    {
        GenericWaitingScreen.StopWaiting();
        // Picks the entry for the current instrument. The result is null when the download failed
        // or holds no entry for it.
        tutorial = result.Data != null ? Array.Find(result.Data, (TuningTutorialData d) => d.Instrument == ProfileManager.CurrentInstrument) : null;
        if (tutorial == null)
        {
            Debug.LogError("No tutorial data found for " + ProfileManager.CurrentInstrument);
            AbortTutorial();
            return;
        }
        stringCount = ProfileManager.CurrentInstrument.GetStringCount();
        // Messages and voiceovers are indexed by string, so each array needs at least one entry
        // per string; extra entries are ignored. For example, an entry with four of each fails for
        // a six-string instrument.
        if (tutorial.Messages.Length < stringCount || tutorial.Voiceovers.Length < stringCount)
        {
            Debug.LogError("Invalid tutorial data for " + ProfileManager.CurrentInstrument);
            AbortTutorial();
            return;
        }
        // Subscribe starts the voiceover load, but nothing waits on it before the video plays.
        VoiceOverPlayer.LoadKeys(tutorial.Voiceovers).Subscribe();
        // Only these three instruments swap tuning sounds while the video plays; the sounds are
        // restored in the video's completion callback before the tutorial shows.
        bool tuningSoundsSwapped = ProfileManager.CurrentInstrument == Instrument.Guitar || ProfileManager.CurrentInstrument == Instrument.Bass || ProfileManager.CurrentInstrument == Instrument.Ukulele;
        if (tuningSoundsSwapped)
        {
            TunerAudio.SwapTuningSounds();
        }
        PrivarenMoviePlayer.PlayFullScreenVideo(GetTuningVideo(), delegate
        {
            if (tuningSoundsSwapped)
            {
                TunerAudio.RestoreTuningSounds();
            }
            ShowTutorial();
        });
    }

    private void ShowTutorial()
    {
        // The video callback can fire after the host was destroyed. Unity's null check then stops
        // the tutorial from being shown.
        if ((UnityEngine.Object)(object)this == null)
        {
            return;
        }
        TunerMenuPage.ShowTutorial().Subscribe();
        SimpleMenuPage<TuningTutorialMenuPage>.Show();
        MenuPage<TuningTutorialMenuPage>.Instance.VideoUrl = GetTuningVideo();
        this.DelayedCallFrames(1, delegate
        {
            HideStringButtons();
        });
    }

    private void AbortTutorial()
    {
        // Ends without tuning, then opens the onboarding tuner and skips onboarding with the Tuned
        // preference.
        FinishTutorial(didTune: false);
        TunerMenuPage.Show(TunerUIType.Onboarding, delegate
        {
            TuningOnboarding.Skip(TunerSettingsHandler.TunerSettingsPref.Tuned);
        });
    }

    private void HideStringButtons()
    {
        if (TuningTutorial.OnStringButtonShowToggled != null)
        {
            for (int i = 0; i < stringCount; i++)
            {
                TuningTutorial.OnStringButtonShowToggled(i, arg2: false);
            }
        }
        // Tuning of the first string begins 0.75 seconds after the buttons are hidden.
        this.DelayedCall(0.75f, delegate
        {
            TuneNextString();
        });
    }

    private void TuneNextString()
    {
        currentString++;
        // Compares against the instrument's live string count. For a six-string instrument,
        // indexes 0 to 5 are tuned and the seventh call finishes the tutorial.
        if (currentString >= ProfileManager.CurrentInstrument.GetStringCount())
        {
            FinishTutorial(didTune: true);
            return;
        }
        if (TuningTutorial.OnStringButtonShowToggled != null)
        {
            TuningTutorial.OnStringButtonShowToggled(currentString, arg2: true);
        }
        TuneString(currentString, tutorial.Messages[currentString], tutorial.Voiceovers[currentString]);
    }

    private void TuneString(int index, string message, string voiceover)
    {
        if (!string.IsNullOrEmpty(voiceover))
        {
            VoiceOverPlayer.Play(voiceover);
        }
        // OnTuning(true) is raised only for the first string.
        if (index == 0 && TuningTutorial.OnTuning != null)
        {
            TuningTutorial.OnTuning(obj: true);
        }
        MenuPage<TuningTutorialMenuPage>.Instance.AddMessage(message);
        // Manual mode with only this string active limits the tuner to the one string being
        // taught.
        TuningsAndInstruments.Instance.autoMode = false;
        TuningsAndInstruments.Instance.DisableAllString();
        TuningsAndInstruments.Instance.ActivateString(index);
        TuningsAndInstruments.Instance.SameNoteAutoOrManualMode(index);
        // Removing the handler before adding it keeps exactly one subscription, even when
        // TuneString runs again.
        TunerHistory.OnTunedString -= HandleTunedString;
        TunerHistory.OnTunedString += HandleTunedString;
    }

    private void HandleTunedString(int index, bool isCorrectString)
    {
        // Tunes of other strings and wrong-string reports are ignored. Advancing waits for any
        // voiceover still playing; the handler is off until the next string's TuneString, so
        // more reports while waiting do not advance again.
        if (isCorrectString && index == currentString)
        {
            TunerHistory.OnTunedString -= HandleTunedString;
            if (VoiceOverPlayer.IsAnyPlaying())
            {
                StartCoroutine(WaitForVoiceover(delegate
                {
                    TuneNextString();
                }));
            }
            else
            {
                TuneNextString();
            }
        }
    }

    /// <summary>
    /// Polls once per frame until no voiceover is playing, then runs the callback if there is one.
    /// </summary>
    private IEnumerator WaitForVoiceover(Action callback)
    {
        while (VoiceOverPlayer.IsAnyPlaying())
        {
            yield return null;
        }
        if (callback != null)
        {
            callback();
        }
    }

    private void CompleteTask()
    {
        if (MissionManager.CurrentTask != null)
        {
            // Marks the active mission task as fully complete.
            MissionManager.CurrentTask.Completion = 1f;
        }
    }

    private string GetTuningVideo()
    {
        if (tutorial == null)
        {
            return null;
        }
        string skillLevelTuningVideo = GetSkillLevelTuningVideo();
        // A missing skill-specific URL falls back to the generic video; levels the switch does not
        // handle already return it.
        return skillLevelTuningVideo ?? tutorial.TuningVideo;
    }

    private string GetSkillLevelTuningVideo()
    {
        switch (skillLevel)
        {
            case SkillLevel.Newbie:
                return tutorial.TuningVideoNewbie;
            case SkillLevel.Beginner:
                return tutorial.TuningVideoBeginner;
            case SkillLevel.Intermediate:
                return tutorial.TuningVideoIntermediate;
            case SkillLevel.Advanced:
                return tutorial.TuningVideoAdvanced;
            default:
                return tutorial.TuningVideo;
        }
    }
}
