using System;
using Drasaren.WelEvaluator;
using UniRx;
using Zenject;

// Handles logic and state of Adaptive Game mode

public class AdaptiveMode : IDisposable, ITickable, IPlaybackRangeEndHandler
{
    /// <summary>
    /// Phrase loops one phrase until it is played fast enough; Tempo scales speed with the
    /// multiplier and restarts from a set point. None means adaptive behaviour is inactive.
    /// </summary>
    public enum AdaptivePlaybackType
    {
        None = 0,
        Phrase = 1,
        Tempo = 2
    }

    /// <summary>
    /// Off stops looping and pauses evaluation, NormalPlay plays the whole song with evaluation
    /// running, and On loops the current phrase with evaluation cycling through awaited events.
    /// </summary>
    public enum PhraseSwitch
    {
        Off = 0,
        NormalPlay = 1,
        On = 2
    }

    public static bool AdaptiveModeToggle;

    private AdaptivePlaybackType currentPlaybackType = AdaptivePlaybackType.None;

    public AdaptivePlaybackType PlaybackType
    {
        get
        {
            // When the mode is not valid this reports None, whatever type was stored earlier.
            if (ValidAdaptiveMode())
            {
                return currentPlaybackType;
            }

            return AdaptivePlaybackType.None;
        }
        set => SetPlaybackType(value);
    }

    private readonly ExerciseAudioTrack backingTrackPlaybackController;
    private readonly ExerciseSong exerciseSong;
    private readonly WelEvaluator voiceEvaluator;
    private TabBlocks tabBlocks;

    public bool IsPhraseSet { get { return CurrentPhraseData != null; } }

    public GPT_Events.TabsPhraseMessage CurrentPhraseData { get; private set; }
    public bool CurrentPhrasePassed = true;

    //times every event to see if it was playing fast enough; This field only holds on to the time when the first event was succeeded and will be updated again when a new phrase is played
    private DateTime EventSuccessTimer;

    public static bool ValidAdaptiveMode()
    {
        // All three must hold: the static toggle, the remote AdaptiveMode setting and guitar as
        // the instrument.
        return AdaptiveModeToggle && (bool)VariableDeclarations.Retention.AdaptiveMode &&
               ProfileManager.CurrentInstrument == Instrument.Guitar;
    }

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    [Inject]
    public AdaptiveMode(ExerciseSong exerciseSong, ExerciseAudioTrack backingTrackPlaybackController, WelEvaluator voiceEvaluator)
    {
        this.backingTrackPlaybackController = backingTrackPlaybackController;
        this.exerciseSong = exerciseSong;
        this.voiceEvaluator = voiceEvaluator;

        CurrentPhraseData = null;

        // Registering as the range-end handler lets Tick restart tempo mode from
        // AdaptiveTempoStartRange instead of the default end handling.
        if (MainGameplayController.Instance != null)
        {
            MainGameplayController.Instance.PlaybackRangeEndHandler = this;
            MainGameplayController.Instance.AdaptiveMode = this;
        }

        // Runs before the scoring hookup, so the starting speed is set from the base multiplier
        // and not from a multiplier change event.
        ResetPlaybackType();
        if (ScoringHandler.Instance != null)
        {
            ScoringHandler.Instance.AdaptiveMode = this;
            // Dispose removes this handler; without that the score calculator would keep this
            // instance alive and keep changing playback speed.
            ScoringHandler.Instance.ScoreCalculator.MultiplierChanged += HandleMultiplierChanged;
        }

        tabBlocks = GetGuitarTabTrack();

        subscriptions.Add(GPT_Events.AdaptiveMode
            .Subscribe(HandleTabPhraseMessage));
        subscriptions.Add(voiceEvaluator.EventEvaluated
            .Subscribe(HandleCurrentPhraseEventEvaluated));
        subscriptions.Add(GPT_Events.PlayingPhrase
            .Subscribe(HandleIsPhrasePlaying));
        subscriptions.Add(MainGameplayController.MainGameplayExited
            .Subscribe(HandleMainGameplayExit));
    }

    public void Dispose()
    {
        if (ScoringHandler.Instance != null)
        {
            ScoringHandler.Instance.ScoreCalculator.MultiplierChanged -= HandleMultiplierChanged;
        }

        subscriptions.Dispose();
    }

    // Handles switching adaptive mode on and off
    private void HandleTabPhraseMessage(GPT_Events.AdaptiveModeMessage tabsPhraseMessage)
    {
        if (!ValidAdaptiveMode()) return;

        switch (tabsPhraseMessage.AdaptivePlaybackMode)
        {
            case AdaptivePlaybackType.Tempo:
                //If the adaptive mode was adapted into tempo mode we should restart the exercise
                PlaybackType = AdaptivePlaybackType.Tempo;
                SetPlaybackMode(PhraseSwitch.NormalPlay);
                // The restart point is one second after the phrase start and runs to the end of
                // the active range. Tick seeks back to its Start.
                AdaptiveTempoStartRange = TimeRange.FromStartAndEnd(tabsPhraseMessage.StartTime + TimeSpan.FromSeconds(1), exerciseSong.ActivePlaybackRange.End);
                exerciseSong.UpdatePhrasePlaybackRange(AdaptiveTempoStartRange);

                break;
            //if the adaptive mode was adapted into Phrase User Trainer mode we should move the playback position int the beginning of the phrase and loop the phrase
            case AdaptivePlaybackType.Phrase:
                PlaybackType = AdaptivePlaybackType.Phrase;
                SetPlaybackMode(PhraseSwitch.Off);
                // Phrase mode always plays at full speed: RefreshMultiplier sets 1 in Phrase mode
                // whatever value is passed.
                RefreshMultiplier(5);
                break;
        }
    }

    //Ensure that phrase playback is off but is initialized to this mode without the UI
    public void ResetPlaybackType()
    {
        SetPlaybackType(AdaptivePlaybackType.None);
        ResetAdaptiveModeSettings();
        SlowDownAdaptiveMode();
    }

    public void ResetCurrentPhrase()
    {
        CurrentPhraseData = null;
        CurrentPhrasePassed = true;
        SetPlaybackMode(PhraseSwitch.Off);
    }

    public void ResetAdaptiveModeSettings()
    {
        if (!ValidAdaptiveMode()) return;

        SetPlaybackMode(PhraseSwitch.Off);

        TextAnnotationPopup.Hide();

        exerciseSong.UpdatePhrasePlaybackRange(exerciseSong.GetSectionsRange());
    }

    private void HandleMultiplierChanged(object sender, EventArgs e)
    {
        RefreshMultiplier(((ScoreCalculator)sender).Multiplier);
    }

    // Sets the playback speed according to the score multiplier
    public void RefreshMultiplier(int multiplier)
    {
        // Tempo mode maps multipliers to speed: 1 or 2 gives 0.65, 3 gives 0.8, 4 gives 0.9 and 5
        // gives 1.0. Anything else, including 0 or values above 5, falls to 0.5.
        if (!ValidAdaptiveMode()) return;

        // If an adaptive mode is slowing down to a fixed tempo speed (currently it is only used by Phrase User Trainer mode), you don't need to change slow down ratios
        if (PlaybackType == AdaptivePlaybackType.Phrase)
        {
            backingTrackPlaybackController.SetPlaybackSpeed(1);
            return;
        }

        // Handles automatically squaring up to speed
        switch (multiplier)
        {
            //Starting tempo: 65% / 0.65
            case 2:
            case 1:
                backingTrackPlaybackController.SetPlaybackSpeed(0.65f);
                break;
            // Loosely setting tempo: 80% / 0.8
            case 3:
                backingTrackPlaybackController.SetPlaybackSpeed(0.8f);
                break;
            // Nearly Bulls eye tempo: 90% / 0.9
            case 4:
                backingTrackPlaybackController.SetPlaybackSpeed(0.9f);
                break;
            case 5:
                backingTrackPlaybackController.SetPlaybackSpeed(1f);
                break;
            default:
                backingTrackPlaybackController.SetPlaybackSpeed(0.5f);
                break;
        }
    }


    // If the player has failed (or has never played) a song (or specific phrase) then reset adaptive mode to initial values
    public void SlowDownAdaptiveMode()
    {
        if (!ValidAdaptiveMode()) return;

        RefreshMultiplier(AdaptiveModeMultiplierBase);
    }

    public bool AdaptiveModeOnOrOff()
    {
        // Returns true when adaptive mode is not valid, so callers treat normal play as the
        // default.
        if (!ValidAdaptiveMode()) return true;

        return PlaybackType != AdaptivePlaybackType.Phrase;
    }

    public void SetPlaybackMode(PhraseSwitch playbackType)
    {
        if (!ValidAdaptiveMode()) return;

        switch (playbackType)
        {
            case PhraseSwitch.Off:

                exerciseSong.Play(false);
                voiceEvaluator.PauseEvaluation = true;

                // A zero TimeSpan is the loop position sent when looping stops. The On case sends
                // the current playback position instead.
                GPT_Events.GameplayPhraseLooping(new TimeSpan());

                break;

            case PhraseSwitch.NormalPlay:

                // Ensure that note evaluation is turned off and that global playback is ON
                voiceEvaluator.AutoCycleThroughWaitedEvents = false;

                exerciseSong.Play(false);

                GPT_Events.GameplayPhraseLooping(new TimeSpan());

                voiceEvaluator.PauseEvaluation = false;

                break;

            case PhraseSwitch.On:

                // Ensure notes are being evaluated and that only phrase is playing
                voiceEvaluator.AutoCycleThroughWaitedEvents = true;

                // Only the backing track is paused for the phrase. The loop position is read right
                // after the pause.
                backingTrackPlaybackController.PauseForPhrase(true);

                GPT_Events.GameplayPhraseLooping(backingTrackPlaybackController.CurrentPlaybackPosition);

                voiceEvaluator.PauseEvaluation = false;
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(playbackType), playbackType, null);
        }
    }

    private void ResetPlaybackSpeed()
    {
        if (!ValidAdaptiveMode()) return;

        backingTrackPlaybackController.SetPlaybackSpeed(1);
    }

    private void SetPlaybackType(AdaptivePlaybackType playbackType)
    {
        // Forcing None when the mode is not valid also hides the UI in the default branch.
        if (!ValidAdaptiveMode()) playbackType = AdaptivePlaybackType.None;

        currentPlaybackType = playbackType;

        switch (currentPlaybackType)
        {
            case AdaptivePlaybackType.Tempo:

                // Entering Tempo starts at the base multiplier of 2, which gives 65% speed.
                RefreshMultiplier(2);

                //Tempo Mode UI should be shown
                AdaptiveModeUI.Show();
                break;
            default:

                //Tempo mode and tone mode UI's should be hidden
                AdaptiveModeUI.Hide();
                break;
        }
    }

    // When user hits a new note in the phrase dissipate the text popup
    private void HandleCurrentPhraseEventEvaluated(EventSuccessAndTiming successAndTiming)
    {
        if (!ValidAdaptiveMode()) return;

        if (CurrentPhraseData == null)
        {
            return;
        }

        // The phrase timer starts only when the evaluated event begins exactly at the phrase
        // start. If that event is never evaluated, EventSuccessTimer keeps its older value.
        if (CurrentPhraseData.Range.Start == successAndTiming.Event.Time.Start)
        {
            EventSuccessTimer = DateTime.Now;
        }
        else if (successAndTiming.Event.Time.Start <= CurrentPhraseData.Range.End)
        {
            // Only the event that runs past the phrase end counts as completing the phrase.
            if (successAndTiming.Event.Time.End > CurrentPhraseData.Range.End)
            {
                // The phrase is too slow when it took more than three times the phrase duration.
                // For a 4 s phrase, anything over 12 s fails.
                if (DateTime.Now - EventSuccessTimer > CurrentPhraseData.Range.Duration.ScaleBy(3))
                {
                    TextAnnotationPopup.Show("Great! Let’s do it again - try a bit quicker...");

                    //start timer to wait before resetting the phrase
                    Observable.Timer(TimeSpan.FromSeconds(3))
                        .Subscribe(_ =>
                        {
                            exerciseSong.ResetPlaybackPosition();
                            exerciseSong.ResetExerciseAtPlaybackPosition(true);

                            if (string.IsNullOrEmpty(CurrentPhraseData.Message))
                            {
                                TextAnnotationPopup.Hide();
                            }
                            else
                            {
                                TextAnnotationPopup.Show(CurrentPhraseData.Message);
                            }
                        });

                    CurrentPhrasePassed = false;
                }
                else
                {
                    TextAnnotationPopup.Hide();
                    // Notes were evaluated fast enough so adaptive mode will go back to 
                    // normal full playback mode & normal playback settings
                    SetPlaybackMode(PhraseSwitch.Off);
                    CurrentPhrasePassed = true;

                    // Play a sound effect to represent the phrase success
                    NativeAudioClip generatedSoundEffectAudioFile = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.GenericSuccess);
                    generatedSoundEffectAudioFile.Play(PrivarenSettings.SoundEffectVolume, false, false);
                }
            }
        }
    }

    private void HandleIsPhrasePlaying(GPT_Events.TabsPhraseMessage tabsPhraseMessage)
    {
        if (!ValidAdaptiveMode()) return;

        // A phrase counts as new when none is set, when it starts later than the current one, or
        // when the message reports that the phrase stopped playing.
        var isNewPhrase = CurrentPhraseData == null || tabsPhraseMessage.Range.Start > CurrentPhraseData.Range.Start ||
                          !tabsPhraseMessage.IsPhrasePlaying;

        // A repeated message for the same start position is ignored, so the loop and popup are not
        // set up again.
        if (tabsPhraseMessage == null || (CurrentPhraseData != null &&
                                          tabsPhraseMessage.Range.Start
                                              .Equals(CurrentPhraseData.Range.Start) &&
                                          !isNewPhrase))
        {
            return;
        }

        if (tabsPhraseMessage.IsPhrasePlaying)
        {
            CurrentPhraseData = tabsPhraseMessage;

            // Let the exercise song mimic a phrase section
            exerciseSong.UpdatePhrasePlaybackRange(CurrentPhraseData.Range);

            // Loop the phrase
            SetPlaybackMode(PhraseSwitch.On);

            // If we have a specific message show that
            if (!string.IsNullOrEmpty(CurrentPhraseData.Message))
            {
                TextAnnotationPopup.Show(CurrentPhraseData.Message);
            }

            // If it's a new phrase, update the tabs
            if (isNewPhrase)
            {
                // The tab track is looked up again here because the scene object may not have
                // existed when the constructor ran.
                if (tabBlocks == null)
                {
                    tabBlocks = GetGuitarTabTrack();
                }

                tabBlocks.SetPhraseFocus(CurrentPhraseData.IsPhrasePlaying, CurrentPhraseData.Range);
            }
        }
    }

    public void Tick()
    {
        // If the playback position surpasses the end of our playback range we handle it here but note that we can override this
        // handling through the sequencer implementation if needed
        if (backingTrackPlaybackController.CurrentPlaybackPosition > exerciseSong.ActivePlaybackRange.End)
        {
            // Only a failed tempo run is restarted. Otherwise passing the range end is left to
            // other handling. AdaptiveTempoStartRange must have been set before this point.
            if (ShouldOverrideEndHandling())
            {
                backingTrackPlaybackController.SeekPlaybackPosition(AdaptiveTempoStartRange.Start, true, false);
                exerciseSong.ResetExerciseAtPlaybackPosition(true);
            }
        }
    }

    public bool ShouldOverrideEndHandling()
    {
        // ScoringHandler.Instance is not null-checked here, unlike in the constructor.
        return ValidAdaptiveMode() && ScoringHandler.Instance.PlayerFailedTempoMode;
    }

    private TabBlocks GetGuitarTabTrack()
    {
        var gameObject = UnityEngine.GameObject.Find("Gameplay3DElements");
        if (gameObject != null)
        {
            return gameObject.GetComponent<TabBlocks>();
        }

        return null;
    }

    private void HandleMainGameplayExit(Unit obj)
    {
        ResetPlaybackSpeed();
    }

    /*
	 The way we handle slowing down the first time after tempo starts 
	 feels a bit hacky, but is what currently works. To expand and understand we are allowing the user to Continue playing past the end point
	 as a GRACE PERIOD. In this period of time we RESEEK TO THE BEGINNING OF THE PHRASE that will loop (maintaining an invisible range we can then return to).
	 This SkullDuggery leaves the engine in the state it SHOULD BE IN, setting it up for correct further execution.
	  */
    public TimeRange AdaptiveTempoStartRange;
    

    // This is the key multiplier used to work out song speed in relation to the number of
    // good notes the user has played. The speeds work thus:
    // * 2 is the initial song speed. Speed is 65%
    // * 3 is one good note in a row. Speed is 80%
    // * 4 is two good notes in a row. Speed is 90%
    // * 5 means they've played 3 or more good notes consecutively. Speed is 100%
    public const int AdaptiveModeMultiplierBase = 2;
}
