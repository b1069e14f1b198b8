/*
 * Runs an ear-training round. When the shared logic announces a new tablature or sheet, the
 * MiniGameNewChord helper produces the next chord. Static events then show that chord, refresh the
 * answer buttons and ask for it to be played after a delay. Button presses reported by
 * MiniGameButtons are relayed as correct or wrong answer events. Init must run before any
 * generation event arrives, because those handlers use the helper that Init creates.
 */
using UnityEngine;

public class MiniGame3_EarTrainer : MonoBehaviour {
  public delegate void AnswerHandler();
  public static event AnswerHandler OnCorrectAnswer;
  public static event AnswerHandler OnWrongAnswer;
  public static event AnswerHandler OnCorrectCircle;
  public delegate void ChangeHandler<T> ( T value);
  public static event ChangeHandler<MiniGame.ChordShape> OnChangeTablature;
  public static event ChangeHandler<MiniGame.SheetNotes> OnChangeSheet;
  public delegate void ButtonsHandler<T> (T value);
  public static event ButtonsHandler<MiniGame.ChordNameChoice> OnChangeButtons;
  public delegate void PlaySynthDelayTablatureHandler ( float delay, MiniGame.ChordShape tablature );
  public static event PlaySynthDelayTablatureHandler OnPlaySynthDelay_Tablature;
  public delegate void PlaySynthDelaySheetHandler ( float delay, MiniGame.SheetNotes sheet );
  public static event PlaySynthDelaySheetHandler OnPlaySynthDelay_Sheet;
  public delegate void PlaySynthHandler<T> (T value);
  public static event PlaySynthHandler<MiniGame.ChordShape> OnPlaySynth_Tablature;
  public static event PlaySynthHandler<MiniGame.SheetNotes> OnPlaySynth_Sheet;

  /// <summary>
  /// Prefab that Init instantiates once and places under the sibling found at MiniGame.pathBottom.
  /// </summary>
  public GameObject buttonsGO;

  private MiniGameGeneralLogic miniGameGeneralLogic;
  private MiniGameNewChord miniGameNewChord;

  private void Awake()
  {
    // Each subscription made here is undone in OnDestroy. Without that, the static events would
    // keep calling this component after it is destroyed.
    MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
    MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;

    MiniGameGeneralLogic.OnNewTablature += GenerateNewTablature;
    MiniGameGeneralLogic.OnNewSheet += GenerateNewSheet;
    MiniGameGeneralLogic.OnNewLevel += NewLevel;
  }

  private void OnDestroy()
  {
    MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
    MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;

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

    // The helper is added to this same GameObject, so it is destroyed with it. Calling Init twice
    // would add a second helper and keep only the newest reference.
    miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
    miniGameNewChord.Init(miniGameGeneralLogic);

    // ------ make trainer buttons ----
    GameObject go = null;
    // "../" climbs to this object's parent, so the buttons land in the sibling named by
    // MiniGame.pathBottom. If that sibling is missing, Find returns null and the .transform access
    // throws.
    go = Instantiate( buttonsGO);
    go.transform.parent = transform.Find( "../" + MiniGame.pathBottom).transform;
    // Setting transform.parent keeps the world placement, so scale and local position are reset
    // afterwards to fit the new parent.
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;
  }

  /// <summary>
  /// Resets the game.
  /// </summary>
  private void ResetGame() {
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
    if( OnCorrectCircle != null)
      OnCorrectCircle();
  }

  /// <summary>
  /// Handles a wrong answer.
  /// </summary>
  private void WrongAnswer() {
    if (OnWrongAnswer != null)
      OnWrongAnswer();
  }

  /// <summary>
  /// Generates the new tablature.
  /// </summary>
  private void GenerateNewTablature() {
    miniGameNewChord.GenerateNewTablature();

    if (OnChangeTablature != null)
      OnChangeTablature( miniGameNewChord.CurrentTablature);

    if (OnChangeButtons != null) {
      // Outside Round mode the choice uses display names, and in Round mode it uses the plain
      // names. In each branch, the correct answer and the offered list are taken from the same
      // kind of name.
      if ( MiniGameMain.gameMode != MiniGame.GameMode.Round) {
        OnChangeButtons( new MiniGame.ChordNameChoice( miniGameNewChord.CurrentTablature.displayName,
                                      miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
      } else {
        OnChangeButtons( new MiniGame.ChordNameChoice( miniGameNewChord.CurrentTablature.name,
                                          miniGameGeneralLogic.GetListOfUniqueNamesValue()));
      }
    }

    // Playback is requested last, with a delay of 0.75, after the display and button events have
    // been raised.
    if (OnPlaySynthDelay_Tablature != null)
      OnPlaySynthDelay_Tablature(.75f, miniGameNewChord.CurrentTablature);
  }

  /// <summary>
  /// Generates the new sheet.
  /// </summary>
  private void GenerateNewSheet() {
    // Follows the same sequence as GenerateNewTablature, but the helper's CurrentSheet feeds the
    // display, the button choices and the delayed playback.
    miniGameNewChord.GenerateNewSheet();

    if (OnChangeSheet != null)
      OnChangeSheet( miniGameNewChord.CurrentSheet);

    if (OnChangeButtons != null) {
      if ( MiniGameMain.gameMode != MiniGame.GameMode.Round) {
        OnChangeButtons( new MiniGame.ChordNameChoice( miniGameNewChord.CurrentSheet.displayName,
            miniGameGeneralLogic.GetListOfUniqueDisplayNamesValue()));
      } else {
        OnChangeButtons( new MiniGame.ChordNameChoice( miniGameNewChord.CurrentSheet.name,
            miniGameGeneralLogic.GetListOfUniqueNamesValue()));
      }
    }

    if (OnPlaySynthDelay_Sheet != null)
      OnPlaySynthDelay_Sheet(.75f, miniGameNewChord.CurrentSheet);
  }
}
