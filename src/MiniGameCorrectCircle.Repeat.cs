/*
 * Plays a correct-answer circle animation whenever one of five mini game types raises its
 * OnCorrectCircle event. A new chord's prepare event resets the circle to show the OK icon with an
 * empty label, while PrepareName swaps the icon for a text label.
 */
using UnityEngine;

public class MiniGameCorrectCircle : MonoBehaviour
{
    public Animation circleAnimation;
    public UILabel label;
    public GameObject okIcon;

    string newName;

    /// <summary>
    /// Starts with the OK icon shown and no text, the same state PrepareOk restores.
    /// </summary>
    void Awake()
    {
        MiniGameNewChord.OnPrepareCorrectCircle_Ok += PrepareOk;

        MiniGame1_ChordQuiz.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame2_TapChord.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame3_EarTrainer.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame4_ChordPlay.OnCorrectCircle += AnimateCorrectCircle;
        MiniGame8_QuestionQuiz.OnCorrectCircle += AnimateCorrectCircle;

        label.text = "";
        okIcon.SetActive(true);
    }

    /// <summary>
    /// Removes every static subscription made in Awake so no event calls this object after it is
    /// destroyed.
    /// </summary>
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
    /// The icon is hidden so the name is shown alone.
    /// </summary>
    void PrepareName(string name)
    {
        label.text = name;
        okIcon.SetActive(false);
    }

    void PrepareOk()
    {
        label.text = "";
        okIcon.SetActive(true);
    }

    void AnimateCorrectCircle()
    {
        circleAnimation.Play();
    }
}
