/*
 * Goes home and, when daily lessons are enabled, starts the daily lesson once the home page
 * reports itself visible.
 */
using System;
using UniRx;

public class DailyLessonFollower : Follower
{
    private static void StartDailyLesson(bool homeVisible)
    {
        // Only a true visibility value starts the lesson; a false value is ignored.
        if (homeVisible)
        {
            MenuPage<HomeMenuPage>.Instance.InvokeDailyLesson();
        }
    }

    public DailyLessonFollower()
    {
    }

    public override void Follow()
    {
	    ShowHome();
	    
        // Start the daily lesson once the home page has become visible
        if (StatisticsManager.PlayingStatistics.DailyLesson)
        {
            MenuPage<HomeMenuPage>.Visible.Take(1).Timeout(TimeSpan.FromSeconds(2)).Subscribe(StartDailyLesson);
        }
    }
}
