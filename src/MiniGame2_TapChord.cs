using UnityEngine;

/// <summary>
/// Relays answers from MiniGame_Tap and the level and tablature signals of the shared logic to this
/// game's own static events. miniGameNewChord only exists after Init, so those signals must not
/// arrive earlier.
/// </summary>
public class MiniGame2_TapChord : MonoBehaviour {
  public delegate void AnswerHandler();
  public static event AnswerHandler OnCorrectAnswer;
  public static event AnswerHandler OnWrongAnswer;
  public static event AnswerHandler OnCorrectCircle;
  public delegate void ValueHandler<T> (T value);
  public static event ValueHandler<MiniGame.ChordShape> OnChangeTablature;

  private MiniGameGeneralLogic miniGameGeneralLogic;
  private MiniGameNewChord miniGameNewChord;

  private void Awake()
  {
    // The events are static, so an instance that stays subscribed would keep being called after it
    // is destroyed; OnDestroy removes exactly these handlers.
    MiniGameGeneralLogic.OnNewTablature += GenerateNewChord;
    MiniGameGeneralLogic.OnNewLevel += NewLevel;

    MiniGame_Tap.OnCorrectAnswer += CorrectAnswer;
    MiniGame_Tap.OnWrongAnswer += WrongAnswer;
  }

  private void OnDestroy()
  {
    MiniGameGeneralLogic.OnNewTablature -= GenerateNewChord;
    MiniGameGeneralLogic.OnNewLevel -= NewLevel;

    MiniGame_Tap.OnCorrectAnswer -= CorrectAnswer;
    MiniGame_Tap.OnWrongAnswer -= WrongAnswer;
  }

  /// <summary>
  /// Init the specified _miniGameGeneralLogic.
  /// </summary>
  /// <param name="_miniGameGeneralLogic">_mini game general logic.</param>
  public void Init(MiniGameGeneralLogic _miniGameGeneralLogic) {
    miniGameGeneralLogic = _miniGameGeneralLogic;

    miniGameNewChord = gameObject.AddComponent<MiniGameNewChord>();
    miniGameNewChord.Init(miniGameGeneralLogic);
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
  /// when you register the wrong pitch
  /// </summary>
  private void WrongAnswer() {
    // Only Once mode puts the missed chord back into the pool, and it does so before listeners
    // hear of the miss.
    if (MiniGameMain.gameMode == MiniGame.GameMode.Once)
      miniGameNewChord.AddCurrentTablature(); // add this chord again, until you get it

    if (OnWrongAnswer != null)
      OnWrongAnswer();
  }

  /// <summary>
  /// Generates the new chord.
  /// </summary>
  private void GenerateNewChord() {
    // The chord is generated first because listeners are handed CurrentTablature.
    miniGameNewChord.GenerateNewTablature();
    if (OnChangeTablature != null)
      OnChangeTablature( miniGameNewChord.CurrentTablature );
  }
}
