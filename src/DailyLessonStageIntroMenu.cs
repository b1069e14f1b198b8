/*
 * Introduces the current stage with an optional praise prefix and a remark for that stage. After
 * two seconds it marks the stage as introduced and hides.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonStageIntroMenu : DailyLessonMenu
{
	private static readonly TimeSpan Duration = TimeSpan.FromSeconds(2);

	public Text Headline;

	public override void Initialize()
	{
		base.Initialize();

		var remarks = string.Empty;
		// Keys other than these three get no remark, so the headline may hold only praise, or
		// nothing.
		switch (DailyLesson.CurrentStage.Key)
		{
			case DailyLessonKey.WarmUp:
				remarks = "Let’s warm up first with some songs\nyou’re already familiar with.";
				break;
			case DailyLessonKey.Learn:
				remarks = "Let’s play some new tasks\nfrom your learning path.";
				break;
			case DailyLessonKey.Explore:
				remarks = "Let’s find more songs\nfor you to enjoy.";
				break;
		}

		Headline.text = GetHeadlinePraise() + remarks;

		Observable.Timer(Duration)
			.Subscribe(x =>
			{
				DailyLesson.CurrentStage.IsIntroduced.Value = true;
				Hide();
			})
			.AddTo(this);
	}

	private static string GetHeadlinePraise()
	{
		// Praise is added only for Learn and Explore, and only when the tracker reports runtime in
		// this session; a Learn stage then reads "Way to go! Let's play some new tasks...".
		if (DailyLessonRuntimeTracker.HasRuntimeInCurrentSession)
		{
			switch (DailyLesson.CurrentStage.Key)
			{
				case DailyLessonKey.Learn:
					return "Way to go! ";
				case DailyLessonKey.Explore:
					return "Great work! ";
			}
		}

		return string.Empty;
	}
}
