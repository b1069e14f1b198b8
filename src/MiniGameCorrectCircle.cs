/*
 * Shows a feedback circle driven by static events from several mini-game classes. The new-chord
 * event resets it to the OK icon with an empty label, and the correct-answer events replay its
 * animation. Handlers are added in Awake and removed in OnDestroy, so no static event keeps a
 * reference to a destroyed circle.
 */
using UnityEngine;

public class MiniGameCorrectCircle : MonoBehaviour
{
    public Animation circleAnimation;
    public UILabel label;
    public GameObject okIcon;

    private string newName;

    void Awake()
    {
        MiniGameNewChord.OnPrepareCorrectCircle_Ok += PrepareOk;
        MiniGame1_ChordQuiz.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame2_TapChord.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame3_EarTrainer.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame4_ChordPlay.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame8_QuestionQuiz.OnCorrectCircle += AnimateCorrectCircle;

        label.text = string.Empty;
        okIcon.SetActive(true);
    }

    void OnDestroy()
    {
        MiniGameNewChord.OnPrepareCorrectCircle_Ok -= PrepareOk;
        MiniGame1_ChordQuiz.OnCorrectCircle -= AnimateCorrectCircle;
        MiniGame2_TapChord.OnCorrectCircle -= AnimateCorrectCircle;
        MiniGame3_EarTrainer.OnCorrectCircle -= AnimateCorrectCircle;
        MiniGame4_ChordPlay.OnCorrectCircle -= AnimateCorrectCircle;
        MiniGame8_QuestionQuiz.OnCorrectCircle -= AnimateCorrectCircle;
    }

    /// <summary>
    /// The label and the OK icon take turns: showing a name hides the icon, and PrepareOk does the
    /// reverse.
    /// </summary>
    void PrepareName(string name)
    {
        label.text = name;
        okIcon.SetActive(false);
    }

    void PrepareOk()
    {
        label.text = string.Empty;
        okIcon.SetActive(true);
    }

    void AnimateCorrectCircle()
    {
        circleAnimation.Play();
    }
}
