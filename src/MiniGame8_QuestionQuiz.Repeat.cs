/*
 * Runs a question quiz. Init places an answer-button object under the bottom panel and an inactive
 * description object under the center panel. Each MiniGameGeneralLogic new-quiz request picks a
 * random question and sends it to the diagram and button listeners. Only Once mode is handled: the
 * first request after a level starts copies the full question list, and each later request removes
 * the question just asked before drawing again. Button presses are raised again as this class's
 * static correct and wrong events.
 */
using UnityEngine;
using System.Collections.Generic;
using VXeNaPB;

public class MiniGame8_QuestionQuiz : MonoBehaviour
{
    #region "Fields"

    private MiniGameGeneralLogic miniGameGeneralLogic;

    #endregion

    #region "Public Var"
    public GameObject buttonsGO;
    public GameObject descriptionGO;
    #endregion

    #region "Fields"

    /// <summary>
    /// One generator per instance; Next(count) returns an index from 0 to count minus 1.
    /// </summary>
    System.Random rnd = new System.Random();
    private List<QuizParameter> tempQuiz = new List<QuizParameter>();
    /// <summary>
    /// The last question asked; in Once mode it is removed from tempQuiz on the next request.
    /// </summary>
    private QuizParameter currentQuiz = new QuizParameter();
    /// <summary>
    /// False means the next Once-mode request starts a fresh copy of the question list; NewLevel
    /// sets it back to false.
    /// </summary>
    private bool isNewGame = false;

    #endregion

    #region "Events"

    public delegate void SimpleEventHandler();
    public static event SimpleEventHandler OnCorrectAnswer;
    public static event SimpleEventHandler OnWrongAnswer;
    public static event SimpleEventHandler OnCorrectCircle; 

    public delegate void EventHandler(QuizParameter TextContent);
    public static event EventHandler OnChangeDiagram;

    public delegate void EventHandler<T>(T TextContent);
    public static event EventHandler<QuizParameter> OnChangeButtons;

    #endregion

    void Awake()
    {
        MiniGameButtons.OnButtons_PressedCorrect += CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong += WrongAnswer;

        MiniGameGeneralLogic.OnNewQuiz += GenerateNewQuiz;
        MiniGameGeneralLogic.OnNewLevel += NewLevel;
    }

    void OnDestroy()
    {
        MiniGameButtons.OnButtons_PressedCorrect -= CorrectAnswer;
        MiniGameButtons.OnButtons_PressedWrong -= WrongAnswer;

        MiniGameGeneralLogic.OnNewQuiz -= GenerateNewQuiz;
        MiniGameGeneralLogic.OnNewLevel -= NewLevel;
    }

    public void Init(MiniGameGeneralLogic p_miniGameGeneralLogic)
    {
        miniGameGeneralLogic = p_miniGameGeneralLogic;

        // Instantiate the game objects
        GameObject go = null;

        // Buttons
        go = Instantiate(buttonsGO);
        go.transform.parent = transform.Find("../" + globalVar.pathBottom).transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        // Desciption
        go = Instantiate(descriptionGO);
        go.transform.parent = transform.Find("../" + globalVar.pathCenter).transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        // The description object starts inactive.
        go.SetActive(false);
    }

    void NewLevel()
    {
        isNewGame = false;        
    }

    void CorrectAnswer()
    {
        if (OnCorrectAnswer != null)
            OnCorrectAnswer();

        if (OnCorrectCircle != null)
            OnCorrectCircle();
    }

    void WrongAnswer()
    {
        if (OnWrongAnswer != null)
            OnWrongAnswer();
    }

    void GenerateNewQuiz()
    {
        MiniGame_GameMode mode = MiniGameMain.MiniGameMode;

        switch (mode)
        {
            case MiniGame_GameMode.Once:

                // The first request after NewLevel reloads the whole list; every later one drops
                // the question that was just asked.
                if (!isNewGame)
                {
                    // Start sequence of questions
                    isNewGame = true;
                    tempQuiz.Clear();
                    tempQuiz.AddRange(miniGameGeneralLogic.GetListOfQuizParameter());
                }
                else
                {
                    // Remove old quiz
                    tempQuiz.Remove(currentQuiz);
                }

                //Get new quiz
                if (tempQuiz.Count > 0)
                {
                    // For example, with 3 questions left, Next(3) returns 0, 1 or 2, and that
                    // entry becomes the current question.
                    currentQuiz = tempQuiz[rnd.Next(tempQuiz.Count)];
                }
                else
                {
                    // With the list empty, the current question becomes all empty strings and no
                    // event is raised. Later requests stay here, because removing from an empty
                    // list changes nothing, until NewLevel resets isNewGame.
                    currentQuiz = new QuizParameter(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    return;
                }
                break;

            default:
                // Any mode other than Once logs a warning and raises no event.
                Debug.LogWarning("Unsupported mode! " + MiniGameMain.MiniGameMode);
                
                return;
        }

        // The diagram is updated before the buttons, and both receive the same question.
        if (OnChangeDiagram != null) OnChangeDiagram(currentQuiz);

        if (OnChangeButtons != null) OnChangeButtons(currentQuiz);
    }
}
