/*
 * Runs the play-the-chord game. On each new tablature or sheet from the shared logic,
 * MiniGameNewChord produces a chord. Events then show that chord, hand it to the evaluator and
 * signal that evaluation of it starts. A correct result arrives through
 * MiniGameRecord.OnEvaluatedGood and is relayed as answer events. Init must run first: it creates
 * the helper, the recorder object, a mic level display, and either a next button in Practice mode
 * or a tip in other modes.
 */
using UnityEngine;

public class MiniGame4_ChordPlay : MonoBehaviour {
  public delegate void AnswerHandler();
  public static event AnswerHandler OnCorrectAnswer;
  public static event AnswerHandler OnCorrectCircle;
  public delegate void ChangeHandler<T> (T value);
  public static event ChangeHandler<MiniGame.ChordShape> OnChangeTablature;
  public static event ChangeHandler<MiniGame.SheetNotes> OnChangeSheet;
  public delegate void EvaluatorHandler<T> (T value);
  public static event EvaluatorHandler<MiniGame.ChordShape> OnChangeEvaluator_Tablature;
  public static event EvaluatorHandler<MiniGame.SheetNotes> OnChangeEvaluator_Sheet;
  public static event AnswerHandler OnStartEvaluatingNewChord;

  /// <summary>
  /// Prefabs placed by Init: tipGO outside Practice mode, nextButtonGO only in Practice mode, and
  /// micLevelGO in every mode.
  /// </summary>
  public GameObject tipGO;
  public GameObject nextButtonGO;
  public GameObject micLevelGO;

  private MiniGameGeneralLogic miniGameGeneralLogic;
  private MiniGameNewChord miniGameNewChord;


  private void Awake()
  {
    // Only a good evaluation is handled here, so this class raises no wrong-answer event.
    MiniGameRecord.OnEvaluatedGood += CorrectAnswer;  // when you guess it well

    MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
    MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;

    MiniGameGeneralLogic.OnNewLevel += NewLevel;
  }

  private void OnDestroy()
  {
    MiniGameRecord.OnEvaluatedGood -= CorrectAnswer;  // when you guess it well

    MiniGameGeneralLogic.OnNewTablature -= GenerateNewTablature;
    MiniGameGeneralLogic.OnNewSheet -= GenerateNewSheet;

    MiniGameGeneralLogic.OnNewLevel -= NewLevel;
  }

  /// <summary>
  /// Init the specified _miniGameGeneralLogic.
  /// </summary>
  /// <param name="_miniGameGeneralLogic">_mini game general logic.</param>
  public void Init(MiniGameGeneralLogic _miniGameGeneralLogic) {
    miniGameGeneralLogic = _miniGameGeneralLogic;

    miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
    miniGameNewChord.Init(miniGameGeneralLogic);

    //------------------------
    GameObject go = null;
    // The recorder object sits beside this one under the same parent. Its OnEvaluatedGood event is
    // what drives CorrectAnswer.
    go = Instantiate( new GameObject("MiniGameRecord"));
    go.transform.parent = transform.parent;
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;
    go.AddComponent<MiniGameRecord>();

    //mic level
    go = Instantiate( micLevelGO);
    // The mic level display goes under the sibling at MiniGame.pathLeft. As with the other
    // lookups, a missing path makes the .transform access throw.
    go.transform.parent = transform.Find( "../" + MiniGame.pathLeft).transform;
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;

    // Practice mode offers a button for moving to the next chord, placed 200 local units up. Other
    // modes show the tip 220 units up in the same bottom area.
    if(MiniGameMain.gameMode == MiniGame.GameMode.Practice) {
      // go to next chord button
      go = Instantiate(nextButtonGO);
      go.transform.parent = transform.Find( "../" + MiniGame.pathBottom).transform;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = new Vector3( 0, 200, 0);
    } else {
      go = Instantiate( tipGO);
      go.transform.parent = transform.Find( "../" + MiniGame.pathBottom).transform;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = new Vector3( 0, 220, 0);
    }
  }

  /// <summary>
  /// Resets the game.
  /// </summary>
  private void ResetGame()
  {
    miniGameNewChord.Reset();
  }

  /// <summary>
  /// Starts a new level.
  /// </summary>
  private void NewLevel() {
    miniGameNewChord.NewLevel();
  }

  /// <summary>
  /// Handles a correct answer.
  /// </summary>
  private void CorrectAnswer() {
    if( OnCorrectAnswer != null)
      OnCorrectAnswer();

    // Practice mode still raises OnCorrectAnswer but skips OnCorrectCircle.
    if (MiniGameMain.gameMode != MiniGame.GameMode.Practice)
      if( OnCorrectCircle != null)
        OnCorrectCircle();
  }

  /// <summary>
  /// Generates the new tablature.
  /// </summary>
  private void GenerateNewTablature() {
    miniGameNewChord.GenerateNewTablature();

    // When instrument and sheet are both shown, the sheet is derived from the tablature's name,
    // display name, first fret and strings. This overwrites CurrentSheet, so both views describe
    // the same chord.
    if( MiniGameMain.showInstrumentAndSheet) {
      miniGameNewChord.CurrentSheet = MiniGame.FretToSheet( miniGameNewChord.CurrentTablature.name,
                                                            miniGameNewChord.CurrentTablature.displayName,
                                                            miniGameNewChord.CurrentTablature.firstFret,
                                                            miniGameNewChord.CurrentTablature.strings );
    }

    // The flag selects one set of events. Without it, listeners get the tablature for display and
    // evaluation. With it, they get the derived sheet instead, and the tablature events are not
    // raised.
    if (!MiniGameMain.showInstrumentAndSheet) {
      if (OnChangeTablature != null)
        OnChangeTablature( miniGameNewChord.CurrentTablature);

      if (OnChangeEvaluator_Tablature != null)
        OnChangeEvaluator_Tablature( miniGameNewChord.CurrentTablature );

    } else {
      if (OnChangeSheet != null)
        OnChangeSheet( miniGameNewChord.CurrentSheet);

      if (OnChangeEvaluator_Sheet != null)
        OnChangeEvaluator_Sheet( miniGameNewChord.CurrentSheet);
    }


    // Raised after the display and evaluator events in both branches, so the evaluator already
    // holds the target chord when evaluation starts.
    if (OnStartEvaluatingNewChord != null)
      OnStartEvaluatingNewChord();
  }

  /// <summary>
  /// Generates the new sheet.
  /// </summary>
  private void GenerateNewSheet() {
    // Sheet-only path: no tablature is generated or converted here.
    miniGameNewChord.GenerateNewSheet();

    if (OnChangeSheet != null)
      OnChangeSheet( miniGameNewChord.CurrentSheet);

    if (OnChangeEvaluator_Sheet != null)
      OnChangeEvaluator_Sheet( miniGameNewChord.CurrentSheet);

    if (OnStartEvaluatingNewChord != null)
      OnStartEvaluatingNewChord();
  }
}
