/*
 * Runs a question quiz in Once mode. The first quiz request after a level start copies the
 * question list from the shared logic. Each later request removes the question just shown and
 * picks a random one from those left. The chosen question goes to the diagram and the answer
 * buttons, and button presses are relayed as correct or wrong answer events. Other game modes only
 * log a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiniGame8_QuestionQuiz : MonoBehaviour {
  private MiniGameGeneralLogic miniGameGeneralLogic;
  public delegate void AnswerHandler ();
  public static event AnswerHandler OnCorrectAnswer;
  public static event AnswerHandler OnWrongAnswer;
  public static event AnswerHandler OnCorrectCircle;
  public delegate void DiagramHandler (MiniGame.QuizQuestion quiz);
  public static event DiagramHandler OnChangeDiagram;
  public delegate void ButtonsHandler<T> (T value);
  public static event ButtonsHandler<MiniGame.QuizQuestion> OnChangeButtons;

  public GameObject buttonsGO;
  public GameObject descriptionGO;

  /// <summary>
  /// False means the pool is reloaded on the next quiz request. It starts false, and NewLevel sets
  /// it back to false.
  /// </summary>
  private bool isNewGame;
  private System.Random rnd = new System.Random();
  /// <summary>
  /// Questions not yet shown this level. The pool shrinks by one on each request after the first.
  /// </summary>
  private List<MiniGame.QuizQuestion> tempQuiz = new List<MiniGame.QuizQuestion>();
  /// <summary>
  /// The question shown last. The following request removes it from tempQuiz, whatever the answer
  /// was.
  /// </summary>
  private MiniGame.QuizQuestion currentQuiz;

  private void Awake()
  {
    MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
    MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;

    MiniGameGeneralLogic.OnNewQuiz += GenerateNewQuiz;
    MiniGameGeneralLogic.OnNewLevel += NewLevel;
  }

  private void OnDestroy()
  {
    MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
    MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;

    MiniGameGeneralLogic.OnNewQuiz -= GenerateNewQuiz;
    MiniGameGeneralLogic.OnNewLevel -= NewLevel;
  }

  /// <summary>
  /// Init the specified _miniGameGeneralLogic.
  /// </summary>
  /// <param name="_miniGameGeneralLogic">_mini game general logic.</param>
  public void Init(MiniGameGeneralLogic _miniGameGeneralLogic) {
    miniGameGeneralLogic = _miniGameGeneralLogic;

    GameObject go = null;
    // ------ make trainer buttons ----
    go = Instantiate( buttonsGO);
    go.transform.parent = transform.Find ( "../" + MiniGame.pathBottom).transform;
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;

    // ------ description diagram ----
    go = Instantiate(descriptionGO);
    go.transform.parent = transform.Find ("../" + MiniGame.pathCenter).transform;
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;
    // The description diagram is created inactive.
    go.SetActive (false);
  }

  /// <summary>
  /// Starts a new level.
  /// </summary>
  private void NewLevel() {
    isNewGame = false;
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
  /// Generates the new quiz.
  /// </summary>
  private void GenerateNewQuiz() {
    switch (MiniGameMain.gameMode) {
    case MiniGame.GameMode.Once:
      // Example with 5 questions: the first call loads 5 and picks one. Calls two to five each
      // remove the previous pick and choose from 4, 3, 2 and 1 left. The sixth call finds 0.
      if (!isNewGame) {
        isNewGame = true;
        tempQuiz.Clear();
        tempQuiz.AddRange(miniGameGeneralLogic.GetListOfQuizParameter());
      } else {
        tempQuiz.Remove (currentQuiz);
      }

      if (tempQuiz.Count > 0)
        currentQuiz = tempQuiz[rnd.Next (tempQuiz.Count)];
      else {
        // When the pool is empty, currentQuiz becomes an all-empty question. The early return
        // skips both events, so no listener is told of it.
        currentQuiz = new MiniGame.QuizQuestion( string.Empty, string.Empty, string.Empty,
                                   string.Empty, string.Empty, string.Empty, string.Empty);
        return; // if there's no more quiz, return;
      }

      break;
    default:
      // Only Once mode is handled. In any other mode the method returns before raising an event,
      // and currentQuiz is left unchanged.
      Debug.LogWarning("Unsupported mode! " + MiniGameMain.gameMode);
      return;
    }

    if (OnChangeDiagram != null) {
      OnChangeDiagram (currentQuiz);
    }

    if (OnChangeButtons != null) {
      OnChangeButtons( currentQuiz);
    }
  }
}
