/*
 * Announces the finished stage in the stage's color. After 1.5 s it marks the stage as concluded
 * and hides.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonStageConclusionMenu : DailyLessonMenu
{
	private static readonly TimeSpan Duration = TimeSpan.FromSeconds(1.5f);

	public Text Headline;
	public Image BadgeBorder;
	public Image BadgeFill;
	public Image CheckMarkIcon;

	public override void Initialize()
	{
		base.Initialize();

		Headline.text = $"{DailyLesson.CurrentStage.Title} finished. Keep it up!";

		var stageColor = DailyLesson.CurrentStage.Color;
		BadgeBorder.color = CheckMarkIcon.color = stageColor;
		// The fill uses the stage color at 0.9 alpha, while the border and check mark use the
		// plain stage color.
		BadgeFill.color = ColorExtensions.WithAlpha(stageColor, 0.9f);

		// The timer is disposed with this object, so an earlier destroy skips setting the
		// concluded flag.
		Observable.Timer(Duration)
			.Subscribe(x =>
			{
				DailyLesson.CurrentStage.IsConcluded.Value = true;
				Hide();
			})
			.AddTo(this);
	}
}
