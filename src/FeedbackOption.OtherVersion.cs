/*
 * An option button that carries a feedback reason as its key; initializing stores the key and
 * label and tints the selected-state image, in green unless a color is given.
 */
using UnityEngine;

public class FeedbackOption : OptionButton
{
    public enum FeedbackReason
    {
        NoChoice,

        TooDifficult,

        TooEasy,

        BadContent,

        TechnicalIssue,

        TooLong,

        LearnedNothing,

        TooShort,

        Other = 999
    }


    public FeedbackReason Key { get; private set; }

    public void Initialize(FeedbackReason key, string label) { Initialize(key, label, Palette.Green); }

    public void Initialize(FeedbackReason key, string label, Color color)
    {
        Key = key;
        Label = label;

        ButtonAnimator.ChangeGraphicColor(selectedImage, color);
    }
}
