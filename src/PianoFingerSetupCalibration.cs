/*
 * Runs the piano finger-position calibration screen. StartCalibrationForMidiNotes pauses gameplay,
 * highlights the key span covering the requested notes, creates a PianoFingerCalibrationRunner
 * with this object as its client, and shows the calibration UI. The runner calls back through the
 * client methods to light wrong or correct keys, set which song events are evaluated, and report
 * completion. Finishing, skipping and going back all end in StopCalibration, which disposes the
 * runner, restores the UI, and either resumes play or shows the pause menu. Other components can
 * read the static InPianoFingerCalibration flag, and the start and stop events report each
 * transition.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Drasaren;
using System;
using LanleTor;

public class PianoFingerSetupCalibration : MonoBehaviour, PianoFingerCalibrationRunner.IClient
{
    public delegate void VoidEventWithoutArgs();

    const VoiceoverType FirstCalibrationVoiceover = VoiceoverType.FirstHandPositionScreenForPiano;

    IDisposable calibrationRunner;

    /// <summary>
    /// Raised when the calibration is initiated.
    /// </summary>
    public static event VoidEventWithoutArgs OnPianoFingerCalibrationStarted;

    /// <summary>
    /// Raised when the calibration is finished or skipped.
    /// </summary>
    public static event VoidEventWithoutArgs OnPianoFingerCalibrationStopped;

    public BigPianoHands bigPianoHands;
    public PianoKeysUI pianoKeys;
    public PianoKeysLighter pianoKeysLighter;

    /// <summary>
    /// The label that is placed above the highlighted area to inform the player that they should play that note.
    /// </summary>
    public Text infoText;

    public GameObject skipButton;
    public GameObject backButton;

    /// <summary>
    /// Returns true if the player is in the middle of the calibration. 
    /// </summary>
    public static bool InPianoFingerCalibration { get; private set; }

    /// <summary>
    /// Set on every start and read by StopCalibration to choose between resuming play and showing
    /// the pause menu.
    /// </summary>
    bool playAfterCalibration = true;


    void Awake()
    {
        // The flag is static, so it outlives any single instance; resetting it here keeps a new
        // screen from inheriting a stale true.
        InPianoFingerCalibration = false;
    }

    void OnDestroy()
    {
        InPianoFingerCalibration = false;
        // Clears the shared flag and releases the runner if the object is destroyed
        // mid-calibration without StopCalibration running.
        Disposable.SafeDispose(ref calibrationRunner);
    }

    /// <summary>
    /// Unity only calls Update while the component is enabled, which is between StartCalibration
    /// and StopCalibration, so any gameplay that starts playing during calibration is paused again
    /// on the next frame.
    /// </summary>
    void Update()
    {
        if(MainGameplayController.Instance.IsPlaying())
        {
            MainGameplayController.Instance.Pause();
        }
    }

    public void StartCalibrationForMidiNotes(IList<int> midiNotes, bool playAfterCalibration = true)
    {
        if(MainGameplayController.Instance.IsPlaying())
        {
            MainGameplayController.Instance.Pause();
        }

        // Min and Max throw on an empty sequence, so an empty list leaves the highlight area where
        // it was. For notes {64, 60, 67}, the area spans 60 to 67.
        if(midiNotes.Any())
        {
            var minMidiNote = midiNotes.Min();
            var maxMidiNote = midiNotes.Max();
            pianoKeys.PositionHighlightKeyArea(minMidiNote, maxMidiNote);
        }

        this.playAfterCalibration = playAfterCalibration;

        var song = LanleTor.Instance.GetExerciseSong();
        var evaluator = song.GetWelEvaluator();

        // If the runner rejects its arguments, the warning is logged and the method returns before
        // any UI is shown or the flag is set; gameplay was already paused above.
        try
        {
            Disposable.SafeAssign(ref calibrationRunner, new PianoFingerCalibrationRunner(evaluator, midiNotes, this));
        }
        catch(ArgumentException exception)
        {
            PianoFingerCalibrationRunner.Log.Warning($"{exception}");
            return;
        }

        var doVoiceover = VoiceoverSettings.IsVoiceoverPlayingEnabled();
        // A null type means no voiceover, so the highlight is hidden straight away.
        var voiceoverType = doVoiceover ? FirstCalibrationVoiceover : (VoiceoverType?) null;
        StartCalibrationWithPossibleVoiceover(voiceoverType);
        AdjustPianoKeysHeight(adjust: true);
        infoText.gameObject.SetActive(true);

        InPianoFingerCalibration = true;

        PrivarenMenuManager.EnableNGUICamera(false);
    }

    /// <summary>
    /// With a voiceover, the highlight area shows and the skip button stays hidden until playback
    /// completes. The callback checks this != null, which Unity's destroyed-object comparison makes
    /// false, and checks enabled, so it does nothing after the screen is destroyed or stopped.
    /// </summary>
    void StartCalibrationWithPossibleVoiceover(VoiceoverType? voiceoverType)
    {
        StartCalibration();

        if(voiceoverType != null)
        {
            ToggleHighlight(true);
            VoiceOverPlayer.Play(voiceoverType.Value, () =>
            {
                if(this != null && enabled)
                    ToggleHighlight(false);
            });
        }
        else
        {
            ToggleHighlight(false);
        }
    }

    void StartCalibration()
    {
        if(OnPianoFingerCalibrationStarted != null)
            OnPianoFingerCalibrationStarted();

        if(PauseMenuPage.Visible.Value)
            PauseMenuPage.Hide();

        enabled = true;
        // The back button is hidden during onboarding, matching the early return in BackToMission.
        backButton.SetActive(!OnboardingManager.InOnboardingMode);
    }

    void ToggleHighlight(bool show)
    {
        pianoKeys.ShowHighlightArea(show);
        // Skip is offered only while the highlight area is hidden.
        skipButton.SetActive(!show);
    }

    public void SetEventIdsToEvaluate(int[] idsToSet)
    {
        LanleTor.Instance.GetExerciseSong().SetEventIdsToEvaluate(idsToSet);
    }

    public void HighlightWrongKey(int midiNote)
    {
        pianoKeysLighter.HighlightKeyPressed(midiNote, true, false);
    }

    public void RemoveWrongKeyHighlighting(int midiNote)
    {
        pianoKeysLighter.HighlightKeyPressed(midiNote, false, false);
    }

    public void NotePlayedCorrectly(int midiNote)
    {
        pianoKeysLighter.HighlightKeyPressed(midiNote, true, true);
    }

    /// <summary>
    /// Called by the runner when every note has been played; logs a non-skipped pass before the
    /// shared teardown.
    /// </summary>
    public void CalibrationFinished()
    {
        Analytics.LogEvent(
            "Calibration Screen Passed",
            "Game",
            string.Empty,
            new Dictionary<string, string>{ { "skipped", "false" } },
            true,
            true);
        LanleTor.Instance.GetExerciseSong().ExitFingerCalibrationMode();
        StopCalibration();
    }

    void AdjustPianoKeysHeight(bool adjust)
    {
        // The true case is the calibration layout, and the false case is the normal one;
        // StopCalibration passes MiniGameMain.GameplayGame, so the calibration height stays in
        // that mode.
        if(adjust)
        {
            pianoKeys.AdjustKeysHeight(0f, 0.3f);
        }
        else
        {
            pianoKeys.AdjustKeysHeight(0.13f, 0.32f);
        }
    }

    public void StopCalibration()
    {
        // Stops the opening voiceover if the player finishes or leaves while it is still speaking.
        if(VoiceOverPlayer.IsPlaying(VoiceoverType.FirstHandPositionScreenForPiano))
            VoiceOverPlayer.Stop(VoiceoverType.FirstHandPositionScreenForPiano);

        InPianoFingerCalibration = false;
        Disposable.SafeDispose(ref calibrationRunner);

        pianoKeys.UnpressAllKeys();
        pianoKeys.ShowHighlightArea(false);

        PrivarenMenuManager.EnableNGUICamera(true);

        infoText.gameObject.SetActive(false);
        skipButton.SetActive(false);
        backButton.SetActive(false);

        // With playAfterCalibration true, gameplay resumes; otherwise the pause menu takes over.
        if(playAfterCalibration)
        {
            MainGameplayController.Instance.Play();
        }
        else
        {
            PauseMenuPage.Show();
        }

        AdjustPianoKeysHeight(MiniGameMain.GameplayGame);

        // Disabling the component stops Update from re-pausing the gameplay that was just resumed.
        enabled = false;

        bigPianoHands.StartFade(-2);

        if(OnPianoFingerCalibrationStopped != null)
            OnPianoFingerCalibrationStopped();
    }

    /// <summary>
    /// Same teardown as CalibrationFinished, but the analytics event records the pass as skipped.
    /// </summary>
    public void SkipCalibrationButtonPushed()
    {
        Analytics.LogEvent(
            "Calibration Screen Passed",
            "Game",
            string.Empty,
            new Dictionary<string, string>{ { "skipped", "true" } },
            true,
            true);
        LanleTor.Instance.GetExerciseSong().ExitFingerCalibrationMode();

        StopCalibration();
    }
    
    /// <summary>
    /// Ignored during onboarding. StopCalibration runs first, and may resume play or show the pause
    /// menu, before the minigame menu is closed and gameplay is exited. A "quit" metric is recorded
    /// only if the song end page is not showing.
    /// </summary>
    public void BackToMission()
    {
        if(OnboardingManager.InOnboardingMode)
            return;

        StopCalibration();

        if(MiniGameMain.GameplayGame)
            PrivarenMenuManager.CloseMenu("MiniGame");

        PrivarenMenuManager.EnableNGUICamera(true);
        var mgmc = MainGameplayController.Instance;
        if(!SongEndMenuPage.Visible.Value)
        {
            SessionMetrics.AddCurrentSong("quit");
        }
        mgmc.ExitMainGameplay();
    }
    
}
