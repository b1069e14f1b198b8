/*
 * Sets up microphone evaluation for the chord-play mini game and reports good results through the
 * static OnEvaluatedGood event. Awake takes the evaluator from the running exercise song, hands it
 * to an added instrument-logic component and configures it for the current instrument. When the
 * mini game shows no sheet, Awake also finds the matching fretboard diagram. Each new chord
 * announced by the chord-play game is forwarded to the instrument logic.
 */
using MusicRepresentations.Sheet.Impl;
using Drasaren.WelEvaluator;
using UnityEngine;

public class MiniGameRecord : MonoBehaviour {
    #region Public Variables

    public delegate void OnEvaluatedLickEvent();

    public static event OnEvaluatedLickEvent OnEvaluatedGood;

    #endregion

    #region Private Variables

    ExerciseSong exerSong;
    WelEvaluator welObject;
    public MiniGameMain miniGameMain;

    private MiniGameInstrumentLogic miniGameInstrumentLogic;

    public MiniGame_Fretboard diagram;

    #endregion

    #region Methods

    void Awake() {
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

        if (MiniGameMain.MiniGameType == MiniGameCommon.MiniGameType.Chord_Play) {
            // Only the chord-play type gets the instrument logic and the evaluator; for other
            // types both stay null.
            miniGameInstrumentLogic = gameObject.AddMissingComponent<MiniGameInstrumentLogic>();
            InitMic();
            miniGameInstrumentLogic.Init(this, welObject);
        }

        // welObject also stays null when no exercise song is running, and instrument setup is then
        // skipped.
        if (welObject != null) {
            welObject.InitializeWithInstrument(ProfileManager.CurrentInstrument);
            welObject.SetOpenStringMidiNotes(ProfileManager.CurrentInstrument.GetStandardOpenStringNotes(), -1);
        }

        if (!MiniGameMain.SheetMiniGame && !SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.ShowInstrumentAndSheet) {
            if (ProfileManager.CurrentInstrument == Instrument.Guitar) {
                // For guitar the diagram is left null when ScriptInfo.MGPView is set.
                diagram = !SingletonBehaviour<MiniGameMain>.Instance.ScriptInfo.MGPView ? transform.Find("../" + MiniGameCommon.pathTop + "/Fretboard_Guitar(Clone)").GetComponent<MiniGame_Fretboard>() : null;
            } else if (ProfileManager.CurrentInstrument == Instrument.Ukulele) {
                diagram =
                    transform.Find("../" + MiniGameCommon.pathTop + "/Fretboard_Ukulele(Clone)").GetComponent<MiniGame_Fretboard>();
            } else if (ProfileManager.CurrentInstrument == Instrument.Bass) {
                diagram = transform.Find("../" + MiniGameCommon.pathTop + "/Fretboard_Bass(Clone)").GetComponent<MiniGame_Fretboard>();
            }
        }

        MiniGame4_ChordPlay.OnStartEvaluatingNewChord += StartEvaluating;
    }

    void OnDestroy() {
        MiniGame4_ChordPlay.OnStartEvaluatingNewChord -= StartEvaluating;
    }

    private void InitMic() {
        exerSong = LanleTor.AudioManager.GetRunningExerSong();
        if (exerSong != null) {
            welObject = exerSong.GetWelEvaluator();
        }
    }

    private void StartEvaluating() {
        miniGameInstrumentLogic.StartEvaluatingNewChord();
    }

    /// <summary>
    /// Raises OnEvaluatedGood, which MiniGameNextButton subscribes to so that it can show its
    /// button.
    /// </summary>
    public void CorrectAnswer() {
        if (OnEvaluatedGood != null) {
            OnEvaluatedGood();
        }
    }

    #endregion
}
