/*
 * Stands in for IPlaytimeManager: feedback reads false, lesson-day updates do nothing, and ad
 * requests return true without invoking the callback.
 */
using UniRx;
using System;

namespace ContentTest
{
	public class MockFeedbackAdapter : IPlaytimeManager
	{
		public ReadOnlyReactiveProperty<bool> ShowFeedbackToUser => new ReadOnlyReactiveProperty<bool>(Observable.Return(false));
		public bool NoFeedbackToUser => false;

		public void UpdateCurrentLessonStartDay() {}
		public bool ShowNextAdAndUpdateProfile(Action onAdSkippable = null) => true;
	}
}
