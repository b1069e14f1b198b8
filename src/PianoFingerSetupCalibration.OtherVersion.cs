/*
 * Runs a piano finger placement screen that teaches which keys the right hand's fingers rest on.
 * Starting it with a set of MIDI notes pauses gameplay, places the highlighted key range and
 * creates a PianoFingerCalibrationRunner with this object as its client. The runner then reports
 * wrong, released and correct keys and completion through the client methods. Finishing, skipping
 * or going back all pass through StopCalibration, which disposes the runner, restores the key
 * visuals and the NGUI camera and starts a hand fade. The fade callback either resumes play or
 * shows the pause menu, then clears the static InPianoFingerCalibration flag and raises the
 * stopped event, so other code sees calibration as active until the fade ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanleTor;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;
using UniRx;


/// <summary>
/// This class handles changing sheet music visual hints for the purpose of training player to mapping first five keys of the piano with fingers of his/hers right hand.
/// Utilizes PianoFingerCalibrationRunner to check whether the keys the user should press are actually pressed correctly.
/// </summary>
public class PianoFingerSetupCalibration : MonoBehaviour, PianoFingerCalibrationRunner.IClient
{
    
    /// <summary>
    /// Played only when PianoCalibrationProgress reports the first calibration.
    /// </summary>
    const VoiceoverType FirstCalibrationVoiceover = VoiceoverType.FirstHandPositionScreenForPiano;
    
    public BigPianoHands                bigPianoHands;
    public GameObject                   smallPianoHands;
    public PianoKeysMenuPage            pianoKeys;
    public PianoKeysLighter             pianoKeysLighter;
    public Text                         infoText;
    public GameObject                   skipButton;
    public GameObject                   backButton;
    /// <summary>
    /// Kept as IDisposable so it can be replaced or released; it is disposed both in
    /// StopCalibration and in OnDestroy.
    /// </summary>
    IDisposable                         calibrationRunner;
    /// <summary>
    /// Decides what AfterFade does: resume playback, or pause evaluation and show the pause menu.
    /// </summary>
    bool                                playAfterCalibration = true;

    /// <summary>
    /// If <see cref="PianoFingerSetupCalibration"/> is at play
    /// </summary>
    public static bool InPianoFingerCalibration { get; private set; }

    public delegate void CalibrationEventHandler();

    public static event CalibrationEventHandler OnPianoFingerCalibrationStarted;

    public static event CalibrationEventHandler OnPianoFingerCalibrationStopped;






    void Awake()
    {
        // The flag is static and outlives any instance, so each new instance starts it at false.
        InPianoFingerCalibration = false;
        // The small hands are hidden only in the Lick_Play minigame during gameplay.
        if( MiniGameMain.GameplayGame && MiniGameMain.MiniGameType == MiniGameInfo.GameType.Lick_Play )
        {
            smallPianoHands.SetActive(false);
        }
        else
        {
            smallPianoHands.SetActive(true);
        }

    }

    void OnDestroy()
    {
        InPianoFingerCalibration = false;
        Disposable.SafeDispose( ref calibrationRunner );
    }

    void Update()
    {
        // While this component is enabled, any playback that starts is paused again on the next
        // frame; StopCalibration disables the component to end this.
        if( SingletonBehaviour<MainGameplayController>.Instance.IsPlaying() )
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause( false, false );
        }
    }

    /// <summary>
    /// Start the 5-finger calibration mode and refresh piano key visuals
    /// </summary>
    public void StartCalibrationForMidiNotes( IList<int> midiNotes, bool playAfterCalibration = true )
    {
        if( SingletonBehaviour<MainGameplayController>.Instance.IsPlaying() )
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause( false, false );
        }

        // Min and Max throw on an empty sequence; with no notes the highlight area keeps its
        // earlier position.
        if ( midiNotes.Any() )
        {
            int minKey = midiNotes.Min();
            int maxKey = midiNotes.Max();
            pianoKeys.PositionHighlightKeyArea( minKey, maxKey );
        }

        this.playAfterCalibration = playAfterCalibration;

        var currentSong         = SongSession.GetCurrentSong();
        var welEvaluator = currentSong.GetWelEvaluator();

        try
        {
            // If the runner rejects its arguments, the warning is logged and the method returns
            // before any calibration UI is shown, leaving gameplay paused and the flag false.
            Disposable.SafeAssign( ref calibrationRunner, new PianoFingerCalibrationRunner( welEvaluator, midiNotes, this ) );
        }
        catch( ArgumentException ex )
        {
            PianoFingerCalibrationRunner.Log.Warning( ex.ToString() );
            return;
        }

        bool firstCalibration   = PianoCalibrationProgress.IsFirstCalibration();
        // The cast to a nullable type lets both branches of the conditional share one type.
        VoiceoverType? voiceoverData  = firstCalibration ? FirstCalibrationVoiceover : (VoiceoverType?)null;
        StartCalibrationWithPossibleVoiceover( voiceoverData );

        // Calibration layout for the keys; AfterFade restores the normal values.
        AdjustPianoKeysHeight( true );
        infoText.gameObject.SetActive( true );
        InPianoFingerCalibration = true;

        // Re-enabled by StopCalibration and again by BackToMission.
        PrivarenMenuManager.EnableNGUICamera( false );
    }

    void StartCalibrationWithPossibleVoiceover(VoiceoverType? voiceover)
    {
        StartCalibration();
        
        if (voiceover.HasValue)
        {
            ToggleHighlight(true);
            // The voiceover can end after the component is destroyed or stopped; Unity's null
            // check and the enabled test keep the highlight from being hidden and the skip button
            // shown after calibration has ended.
            Action onFinished = () => {
                if (this != null && enabled)
                {
                    ToggleHighlight(false);
                }
            };
            VoiceoverPlayer.Play(voiceover.Value, onFinished, null);
            return;
        }
        
        // Without a voiceover the skip button appears immediately.
        ToggleHighlight(false);
    }
    
    void StartCalibration()
    {
        // A static event with no subscribers is null, so it is raised only when someone is
        // listening.
        if (OnPianoFingerCalibrationStarted != null)
        {
            OnPianoFingerCalibrationStarted();
        }

        if (PauseMenuPage.Visible.Value)
        {
            PauseMenuPage.Hide();
        }

        // Enabling the component starts the per-frame pause in Update.
        enabled = true;
        // During onboarding there is no way back; BackToMission also returns early in that mode.
        if (Onboarding.InOnboardingMode)
        {
            backButton.SetActive(false);
        }
        else
        {
            backButton.SetActive(true);
        }
    }

    
    /// <summary>
    /// Only button and highlighted keys should be interactable during setup
    /// </summary>
    void ToggleHighlight(bool enable)
    {
        pianoKeys.ShowHighlightArea(enable);
        // The skip button shows only while the highlight area is hidden, so during the first
        // voiceover it stays hidden until playback ends.
        skipButton.SetActive(!enable);
    }

    /// <summary>
    /// Highlight a wrongly pressed key on the piano keys
    /// </summary>
    public void HighlightWrongKey( int midiKey )
    {
        pianoKeysLighter.HighlightKeyPressed ( midiKey, true, false );
    }

    /// <summary>
    /// Remove the highlighting of a wrongly pressed key from the piano
    /// </summary>
    public void RemoveWrongKeyHighlighting( int midiKey )
    {
        pianoKeysLighter.HighlightKeyPressed ( midiKey, false, false );
    }

    public void NotePlayedCorrectly( int midiKey )
    {
        pianoKeysLighter.HighlightKeyPressed( midiKey, true, true );
    }

    public void CalibrationFinished()
    {
        Analytics.LogEvent("Calibration Screen Passed", new Dictionary<string, object> {
            { "skipped", false }
        }, true, true);
        // Finishing and skipping both take the song out of calibration mode before stopping;
        // BackToMission does not.
        SongSession.GetCurrentSong().ExitFingerCalibrationMode();
        StopCalibration();
    }

    void AdjustPianoKeysHeight( bool calibrationActive )
    {
        if ( calibrationActive )
        {
            pianoKeys.AdjustKeysHeight( 0f, 0.3f );
        }
        else
        {
            pianoKeys.AdjustKeysHeight( 0.13f, 0.32f );
        }
    }

    public void StopCalibration()
    {
        // Only the first-calibration voiceover is stopped here.
        if (VoiceoverPlayer.IsPlaying(VoiceoverType.FirstHandPositionScreenForPiano))
        {
            VoiceoverPlayer.Stop(VoiceoverType.FirstHandPositionScreenForPiano);
        }
        
        Disposable.SafeDispose( ref calibrationRunner );
        pianoKeys.UnpressAllKeys();
        pianoKeys.ShowHighlightArea( false );
        PrivarenMenuManager.EnableNGUICamera( true );
        infoText.gameObject.SetActive( false );
        skipButton.SetActive( false );
        backButton.SetActive( false );
        // Disabled before the fade so Update no longer pauses playback when AfterFade calls Play.
        enabled = false;
        // InPianoFingerCalibration stays true and the stopped event waits until this fade calls
        // AfterFade.
        bigPianoHands.StartFade( -2f, AfterFade );
    }

    void AfterFade()
    {
        if( playAfterCalibration )
        {
            SingletonBehaviour<MainGameplayController>.Instance.Play();
        }
        else
        {
            // Evaluation is paused so notes are not scored while the pause menu is shown.
            SongSession.GetCurrentSong().GetWelEvaluator().PauseEvaluation = true;
            PauseMenuPage.Show();
        }
        
        AdjustPianoKeysHeight   ( false );
        InPianoFingerCalibration = false;
        if( OnPianoFingerCalibrationStopped != null )
        {
            OnPianoFingerCalibrationStopped();
        }
    }

    /// <summary>
    /// This button is visible only if there is a target song to play so 
    /// no need to check for null.
    /// </summary>
    public void SkipCalibrationButtonPushed()
    {
        Analytics.LogEvent("Calibration Screen Passed", new Dictionary<string, object> {
            { "skipped", true }
        }, true, true);
        SongSession.GetCurrentSong().ExitFingerCalibrationMode();
        StopCalibration();
    }

    public void BackToMission()
    {
        if (Onboarding.InOnboardingMode)
        {
            return;
        }
        StopCalibration();

        if( MiniGameMain.GameplayGame )
        {
            PrivarenMenuManager.CloseMenu( "MiniGame" );
        }

        PrivarenMenuManager.EnableNGUICamera( true );
        var gameplayController = SingletonBehaviour<MainGameplayController>.Instance;

        // Skip logging stats from the current song in case SongEndMenuPage has already been opened.
        // We may reset the stats internally as well causing crashing inside the SongStats class.
        if( !SongEndMenuPage.Visible.Value  )
        {
             SessionMetrics.AddCurrentSong( "quit" );
        }

        // Subscribe is called with no handlers, so the exit's results and errors are not observed
        // here.
        gameplayController.ExitMainGameplay().Subscribe();
    }
}
