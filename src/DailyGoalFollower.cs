/// <summary>
/// Opens the activity page when the ActiveWeeks statistic is set, and otherwise the daily goal
/// page.
/// </summary>
public class DailyGoalFollower : Follower
{
    public DailyGoalFollower()
    {
    }

    public override void Follow()
    {
        if (StatisticsManager.PlayingStatistics.ActiveWeeks)
        {
            TopMenuPage<ProfileActivityMenuPage>.Show();
        }
        else
        {
            TopMenuPage<DailyGoalMenuPage>.Show();
        }
    }
}
