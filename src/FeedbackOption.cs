/*
 * A selectable option button that carries a feedback Reason key and a label; its selected image is
 * tinted green unless Initialize is given another color.
 */
using UnityEngine;

public class FeedbackOption : OptionButton
{
	public enum Reason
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

	public FeedbackOption.Reason Key { get; private set; }

	public void Initialize(FeedbackOption.Reason key, string label)
	{
		this.Initialize(key, label, Colors.Green);
	}

	public void Initialize(FeedbackOption.Reason key, string label, Color color)
	{
		this.Key = key;
		this.Label = label;
		ButtonAnimator.ChangeGraphicColor(this.selectedImage, color);
	}
}
