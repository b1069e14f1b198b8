/*
 * Fans gameplay events out to a fixed array of five onboarding feedback handlers and exposes three
 * of their states as observables. Initialize removes each subscription before adding it, so
 * repeated calls leave one handler on the exit event. A definition change resets every handler
 * with the loaded exercise annotations, or with null when no MainGameplayController instance
 * exists. Exit stops every handler, and Update forwards the time to each one in array order.
 */
using System;
using UniRx;

public static class OnboardingFeedbackController
{
	/// <summary>
	/// BehaviorSubjects start as ball visible, camera running and zero offset, and they replay the
	/// latest value to each new subscriber.
	/// </summary>
	private static readonly BehaviorSubject<bool> ballVisible = new BehaviorSubject<bool>(true);
	private static readonly BehaviorSubject<bool> cameraStopped = new BehaviorSubject<bool>(false);
	private static readonly BehaviorSubject<TimeSpan> cameraOffset = new BehaviorSubject<TimeSpan>(TimeSpan.Zero);

	public static readonly UniRx.IObservable<bool> BallVisible = ballVisible.AsObservable();
	public static readonly UniRx.IObservable<bool> CameraStopped = cameraStopped.AsObservable();
	public static readonly UniRx.IObservable<TimeSpan> CameraOffsetChanged = cameraOffset.AsObservable();

	/// <summary>
	/// Only these handlers hold the subjects themselves and can push new values; outside code sees
	/// the read-only observables.
	/// </summary>
	private static readonly IOnboardingFeedback[] feedbacks = new IOnboardingFeedback[]
	{
		new BallVisibilityFeedback(ballVisible),
		new HintTextFeedback(),
		new NoteHighlightFeedback(),
		new CameraFeedback(cameraStopped, cameraOffset),
		new TempoFeedback()
	};

	public static void Initialize()
	{
		GameEvents.RemoveListener(GameEvents.EventType.ExerciseDefinitionChanged, new GameEvents.Callback(OnExerciseDefinitionChanged));
		GameEvents.AddListener(GameEvents.EventType.ExerciseDefinitionChanged, new GameEvents.Callback(OnExerciseDefinitionChanged));
		MainGameplayController.OnExitMainGameplay -= new MainGameplayController.ExitHandler(OnExitMainGameplay);
		MainGameplayController.OnExitMainGameplay += new MainGameplayController.ExitHandler(OnExitMainGameplay);
	}

	private static void OnExerciseDefinitionChanged(object sender, string value)
	{
		System.Collections.Generic.List<ExerciseAnnotation> list = MainGameplayController.Instance == null ? null : MainGameplayController.Instance.LoadedExerciseAnnotations;

		for (int i = 0; i < feedbacks.Length; i++)
		{
			feedbacks[i].Reset(list);
		}
	}

	private static void OnExitMainGameplay()
	{
		for (int i = 0; i < feedbacks.Length; i++)
		{
			feedbacks[i].Stop();
		}
	}

	public static void Update(TimeSpan time)
	{
		for (int i = 0; i < feedbacks.Length; i++)
		{
			feedbacks[i].Update(time);
		}
	}
}
