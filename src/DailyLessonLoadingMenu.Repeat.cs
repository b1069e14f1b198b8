/*
 * Shows a preparing message and hides once the task repository reports that it is ready.
 */
using UniRx;
using UnityEngine.UI;

public class DailyLessonLoadingMenu : DailyLessonMenu
{
	public Text Headline;

	public override void Initialize()
	{
		base.Initialize();

		Headline.text = "We’re now preparing your lesson...";

		// Only true values pass the filter; AddTo disposes the subscription when this object is
		// destroyed.
		DailyLessonManager.TaskRepository.IsReady
			.Where(r => r)
			.Subscribe(r => { Hide(); })
			.AddTo(this);
	}
}
