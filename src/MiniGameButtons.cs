using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The answer buttons of the choice mini-games (chord quiz, ear trainer, question quiz). It takes
/// the choices the games send, shows them on its labels, and tells the games through its static
/// events whether the pressed button held the right answer. After a quiz answer it also asks for
/// the question's description.
/// </summary>
public class MiniGameButtons : MonoBehaviour
{
    public delegate void ButtonsAction();
    public delegate void DescriptionAction(MiniGame.QuestionInfo msg);

    public static event ButtonsAction OnButtons_PressedCorrect;
    public static event ButtonsAction OnButtons_PressedWrong;
    public static event DescriptionAction OnButtons_ShowDescription;

    public UILabel[] buttonLabels;

    /// <summary>The texts on the buttons, in button order.</summary>
    public List<string> Choices { get; private set; }

    private string correctChoice;
    private bool hasQuiz;
    private MiniGame.QuizQuestion currentQuiz;
    private readonly System.Random rnd = new System.Random();

    private void Awake()
    {
        Choices = new List<string>();
        MiniGame1_ChordQuiz.OnChangeButtons += SetChoices;
        MiniGame3_EarTrainer.OnChangeButtons += SetChoices;
        MiniGame8_QuestionQuiz.OnChangeButtons += SetQuiz;
    }

    private void OnDestroy()
    {
        MiniGame1_ChordQuiz.OnChangeButtons -= SetChoices;
        MiniGame3_EarTrainer.OnChangeButtons -= SetChoices;
        MiniGame8_QuestionQuiz.OnChangeButtons -= SetQuiz;
    }

    private void SetChoices(MiniGame.ChordNameChoice choice)
    {
        hasQuiz = false;
        correctChoice = choice.correctName;
        Show(new List<string>(choice.displayNames));
    }

    /// <summary>The first answer of a quiz question is the right one; the buttons show them shuffled.</summary>
    private void SetQuiz(MiniGame.QuizQuestion quiz)
    {
        hasQuiz = true;
        currentQuiz = quiz;
        correctChoice = quiz.answers.Count > 0 ? quiz.answers[0] : string.Empty;
        List<string> shuffled = new List<string>(quiz.answers);
        for (int i = shuffled.Count - 1; i > 0; i--)
        {
            int j = rnd.Next(i + 1);
            string swap = shuffled[i];
            shuffled[i] = shuffled[j];
            shuffled[j] = swap;
        }
        Show(shuffled);
    }

    private void Show(List<string> choices)
    {
        Choices = choices;
        if (buttonLabels == null)
            return;
        for (int i = 0; i < buttonLabels.Length; i++)
        {
            if (buttonLabels[i] == null)
                continue;
            buttonLabels[i].gameObject.SetActive(i < choices.Count);
            if (i < choices.Count)
                buttonLabels[i].text = choices[i];
        }
    }

    /// <summary>Called by the button at the given place.</summary>
    public void Press(int index)
    {
        if (index < 0 || index >= Choices.Count)
            return;
        if (Choices[index] == correctChoice)
        {
            if (OnButtons_PressedCorrect != null)
                OnButtons_PressedCorrect();
        }
        else if (OnButtons_PressedWrong != null)
        {
            OnButtons_PressedWrong();
        }
        if (hasQuiz && OnButtons_ShowDescription != null)
            OnButtons_ShowDescription(new MiniGame.QuestionInfo(currentQuiz.questionText, currentQuiz.additionalInfo));
    }
}
