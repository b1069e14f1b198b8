/*
 * Builds the rating popup for one rateable model. Initialize fills the title, the description and
 * a per-model list of feedback checkboxes, sets up the star buttons, and binds a submit button
 * supplied by the caller. Each star change shows or hides the submit button, the comment field and
 * the feedback list. Clicking submit posts the rating through RatingRepository, sends an analytics
 * event and then runs the close callback. While the form is enabled, the keyboard input handler
 * under the app initializer is switched off.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class RatingForm : MonoBehaviour
{
	[SerializeField] private Text title;
	[SerializeField] private Text description;
	[SerializeField] private RatingButtons ratingButtons;
	[SerializeField] private FeedbackOption feedbackOptionPrefab;
	[SerializeField] private GameObject feedbackOptionsRoot;
	[SerializeField] private Text commentsText;
	[SerializeField] private GameObject commentsFieldRoot;

	private IRateable model;
	private readonly List<FeedbackOption> options = new List<FeedbackOption>();
	private GameObject submitButtonReference;
	private Color accentColor = Colors.Green;
	private Color starAccentColor = Colors.Badges.Blue;

	/// <summary>
	/// Ratings from 1 to this value show the feedback list, and 4 or more hide it, so a 2-star
	/// rating offers reasons and a 5-star one does not.
	/// </summary>
	private const int MaxRatingToTriggerFeedback = 3;

	/// <summary>
	/// Stores both colours before delegating, because the other overload reads accentColor for the
	/// feedback options and the title, and starAccentColor for the star buttons.
	/// </summary>
	public void Initialize(IRateable model, Button submitButton, Action onCloseCallback, Color accentColor, Color starAccentColor, bool showSubmitButtonAfterRatingChanged = true, bool closeView = true)
	{
		this.accentColor = accentColor;
		this.starAccentColor = starAccentColor;
		Initialize(model, submitButton, onCloseCallback, showSubmitButtonAfterRatingChanged, closeView);
	}

	public void Initialize(IRateable model, Button submitButton, Action onCloseCallback = null, bool showSubmitButtonAfterRatingChanged = true, bool closeView = true)
	{
		// Must be set before AddFeedbackOptions, which picks the title and the options from the
		// model's type.
		this.model = model;

		AddFeedbackOptions();

		ratingButtons.Initialize(model, starAccentColor);

		submitButton.gameObject.SetActive(false);

		ratingButtons.SelectedRating.Subscribe(value =>
		{
			// With the default showSubmitButtonAfterRatingChanged of true, the button appears only
			// once a star is picked; passing false makes every emitted value show it, including 0.
			submitButton.gameObject.SetActive(!showSubmitButtonAfterRatingChanged || value > 0);
			commentsFieldRoot.SetActive(value > 0);
			feedbackOptionsRoot.SetActive(value > 0 && value <= MaxRatingToTriggerFeedback);
		}).AddTo(this);

		submitButton.OnClickAsObservable().Subscribe(_ =>
		{
			// Submit runs first, so the rating is read from the form before the close callback
			// runs.
			Submit();

			if (onCloseCallback != null)
				onCloseCallback();
		}).AddTo(this);

		title.color = accentColor;
	}

	private void Submit()
	{
		// Keys are the reason values cast to int. Options ticked earlier stay selected while
		// hidden, so they are still collected after the rating rises above 3.
		var selectedOptions = options.Where(o => o.Selected).ToDictionary(option => (int)option.Key, option => option.Label);

		// Nothing is sent unless there is a rating, a ticked option or a comment; a comment alone
		// still posts with rating 0.
		if (ratingButtons.SelectedRating.Value > 0 || selectedOptions.Count > 0 || !string.IsNullOrEmpty(commentsText.text))
		{
			RatingRepository.Rate(model, ratingButtons.SelectedRating.Value, selectedOptions.Select(p => p.Key).ToArray(), commentsText.text);

			// Analytics gets labels rather than keys, with the comment added at the end: ticking
			// "The exercise is too easy" and typing "Fun" sends "The exercise is too easy, Fun".
			var selectedLabels = selectedOptions.Select(p => p.Value).ToList();
			if (!string.IsNullOrEmpty(commentsText.text))
				selectedLabels.Add(commentsText.text);
			RatingAnalytics.SendSubmittedEvent(model, ratingButtons.SelectedRating.Value, string.Join(", ", selectedLabels.ToArray()));
		}
	}

	/// <summary>
	/// Keyboard handling is off while the form is shown and is restored on disable.
	/// </summary>
	private void OnEnable()
	{
		ToggleKeyboardInputHandler(false);
	}

	private void OnDisable()
	{
		ToggleKeyboardInputHandler(true);
	}

	private void AddFeedbackOptions()
	{
		// Picks a handler by the model's type in the order Song, Mission, Task,
		// DailyLessonBlueprint; each one sets the texts and adds four options in display order.
		model.Match<IRateable, Song, Mission, Task, DailyLessonBlueprint>(song =>
		{
			title.text = "Rate this song";
			description.text = song.IsFromSyllabus ? "Did you feel like you learned something new?" : "Rating will help us find more songs you like.";
			AddFeedbackOption(FeedbackOption.Reason.TooDifficult, "The exercise is too difficult");
			AddFeedbackOption(FeedbackOption.Reason.TooEasy, "The exercise is too easy");
			AddFeedbackOption(FeedbackOption.Reason.BadContent, "I didn’t like the song");
			AddFeedbackOption(FeedbackOption.Reason.TechnicalIssue, "I had technical issues");
		}, lesson =>
		{
			title.text = "Rate this mission";
			description.text = "Rating will help us improve the content.";
			AddFeedbackOption(FeedbackOption.Reason.TooDifficult, "The mission was too hard");
			AddFeedbackOption(FeedbackOption.Reason.TooEasy, "The mission was too easy");
			AddFeedbackOption(FeedbackOption.Reason.BadContent, "I’m not interested in this technique");
			AddFeedbackOption(FeedbackOption.Reason.TechnicalIssue, "I had technical issues");
		}, video =>
		{
			// Only TutorialVideoTask gets the video wording. Any other model in this case is rated as
			// an exercise.
			if (video is TutorialVideoTask)
			{
				title.text = "Rate this video";
				description.text = "Rating will help us improve the content.";
				AddFeedbackOption(FeedbackOption.Reason.TooLong, "The video is too long");
				AddFeedbackOption(FeedbackOption.Reason.TooShort, "The video is too short");
				AddFeedbackOption(FeedbackOption.Reason.LearnedNothing, "I learned nothing new");
				AddFeedbackOption(FeedbackOption.Reason.TechnicalIssue, "I had technical issues");
			}
			else // treat as exercise
			{
				title.text = "Rate this exercise";
				description.text = "Rating will help us create better exercises.";
				AddFeedbackOption(FeedbackOption.Reason.TooLong, "The exercise is too long, boring");
				AddFeedbackOption(FeedbackOption.Reason.TooDifficult, "The exercise is too difficult");
				AddFeedbackOption(FeedbackOption.Reason.TooEasy, "The exercise is too easy");
				AddFeedbackOption(FeedbackOption.Reason.LearnedNothing, "I learned nothing new");
			}
		}, dailyPractice =>
		{
			title.text = "Rate the daily lesson";
			description.text = "Let us know what you liked or didn’t like about today’s lesson.\nIt’s the best way for us to improve your experience.";
			AddFeedbackOption(FeedbackOption.Reason.TooDifficult, "The lesson was too hard");
			AddFeedbackOption(FeedbackOption.Reason.TooEasy, "The lesson was too easy");
			AddFeedbackOption(FeedbackOption.Reason.BadContent, "I’m not interested in this feature");
			AddFeedbackOption(FeedbackOption.Reason.TechnicalIssue, "I had technical issues");
		}, other =>
		{
			// Thrown inside Initialize before the star buttons and the subscriptions are set up,
			// so an unsupported model leaves the form unwired.
			throw new NotSupportedException(string.Format("Rating of '{0}' is not supported.", other));
		});
	}

	private void AddFeedbackOption(FeedbackOption.Reason option, string label)
	{
		var feedbackOption = feedbackOptionsRoot.InstantiateAndPrepare(feedbackOptionPrefab);
		feedbackOption.Initialize(option, label, accentColor);
		options.Add(feedbackOption);
	}

	private static void ToggleKeyboardInputHandler(bool enabled)
	{
		// Finds the handler among the initializer's children; when there is none, the toggle does
		// nothing.
		var keyboard = (KeyboardInputHandler)PrivarenInitializer.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
		if (keyboard != null)
			keyboard.enabled = enabled;
	}
}
