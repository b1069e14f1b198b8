/*
 * A dial showing weekly goal progress with an icon, a target label and a completion badge.
 * Initialize configures the base dial, icon and label and can add a click button. Show fades the
 * CanvasGroup in or out and toggles the GameObject. Each time Show is asked to make the dial
 * visible, Populate runs: it applies the current count and replays the badge animation. Initialize
 * has to run before any Show(true), because Populate reads the stored goal.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class ProfileActivityGoalDial : GenericMetricDial {
	#region Serialized Variables
	[SerializeField]
	private Text targetLabel;
	[SerializeField]
	private Image metricIcon;
	[SerializeField]
	private CanvasGroup selfCanvasGroup;
	[SerializeField]
	private CanvasGroup completionBadge;
	[SerializeField]
	[Header("Icons")]
	private List<Sprite> metricIconSprites;
	#endregion
	#region Properties
	private ActivityData.WeeklyGoal goalActivity;
	private string targetLabelFormat;
	private bool isVisible;
	private bool shouldPlayBadgeSound;
	#endregion
	#region Tweens
	private Tween selfFadeTween;
	private Sequence completionSequence;
	#endregion
	#region Setup
	private void Awake() {
		// Hides instantly; a hidden request skips Populate, so the goal need not be set yet.
		Show(false, false);
	}

	public void Initialize(
		ActivityData.WeeklyGoal activity,
		Action onClick = null,
		bool showImmediately = true,
		bool playBadgeSound = true) {

		Initialize(
			DisplayMode.RoundedValue,
			activity.TargetScaled.Value,
			0f);
		goalActivity = activity;
		shouldPlayBadgeSound = playBadgeSound;
		// The sprite list is indexed by the enum's integer value, so its order must follow
		// ActivityType.
		metricIcon.sprite = metricIconSprites[(int)activity.Type];
		// The icon turns green once there is any progress and stays grey at zero; the label copies
		// this color.
		metricIcon.color = activity.CurrentCountScaled > 0 ? Colors.Green : Colors.Grey6;
		SetTarget(activity.TargetScaled.Value, activity.Type);
		// The dial starts at zero; the real count is applied later by Populate.
		SetValue(0f, false, true);
		SetLabelColor(metricIcon.color);
		if (onClick != null) {
			// An existing button is reused, so calling Initialize again does not add a second
			// component.
			var button =
				GetComponent<YUIButton>() ??
				gameObject.AddComponent<YUIButton>();
			button.Customize(true, true, false);
			button.DoOnClick(onClick);
		}

		if (showImmediately) {
			Show(true, true);
		}
	}
	#endregion
	#region Public Methods
	public void Show(bool visible, bool animated = false) {
		if (selfFadeTween != null) {
			// Kill(false) skips the completion callback, so a pending deactivate from an earlier
			// fade-out will not run.
			selfFadeTween.Kill(false);
		}

		// Populate runs before the early return, so a repeated Show(true) still refreshes the
		// value and replays the badge.
		if (visible) Populate();
		if (isVisible == visible) return;
		if (animated) {
			selfFadeTween =
				selfCanvasGroup.DOFade(visible ? 1f : 0f, 0.5f);
			if (visible) {
				// The object is activated when the fade-in starts, so the fade is visible, and
				// deactivated only after the fade-out ends.
				selfFadeTween.OnStart(
					delegate {
						gameObject.SetActive(true);
					});
			} else {
				selfFadeTween.OnComplete(
					delegate {
						gameObject.SetActive(false);
					});
			}
		} else {
			selfCanvasGroup.alpha = visible ? 1f : 0f;
			gameObject.SetActive(visible);
		}

		// The flag changes at once, even while an animated fade is still running.
		isVisible = visible;
	}
	#endregion
	#region Utilities
	private void Populate() {
		SetValue(goalActivity.CurrentCountScaled, true, false);

		if (completionSequence != null) {
			completionSequence.Kill(false);
		}

		completionBadge.alpha = 0f;
		completionBadge.gameObject.SetActive(false);

		// The badge appears only if the goal was reached at least once. It shrinks from 3x to 1x
		// in 0.4s after the value tween's maximum duration, while fading in over 0.5s.
		if (goalActivity.TimesReached > 0) {
			completionSequence = DOTween.Sequence();
			completionBadge.gameObject.SetActive(true);
			completionBadge.transform.localScale = Vector3.one * 3f;
			completionSequence
				.Append(
					completionBadge.transform
						.DOScale(Vector3.one, 0.4f)
						.SetEase(Ease.InQuint)
						.SetDelay(MaxValueTweenDurationInSeconds)
						.OnComplete(
							delegate {
								if (gameObject.activeInHierarchy &&
									shouldPlayBadgeSound)
								{
									MenuSounds.Play(
										MenuSounds.Sound.Stamp, 1f, false);
								}
							}))
				.Join(completionBadge.DOFade(1f, 0.5f));
		}
	}

	private void SetTarget(float target, ActivityType activityType) {
		// On the first call the label's authored text is cached as the format; {0} is filled with
		// the target and {1} with the unit suffix. Later calls reuse the cache because the text
		// itself gets overwritten.
		if (string.IsNullOrEmpty(targetLabelFormat)) {
			targetLabelFormat = targetLabel.text;
		}

		targetLabel.text = string.Format(
			targetLabelFormat,
			target,
			ActivityDataExtensions.GetUnitSuffix(activityType));
	}
	#endregion
}
