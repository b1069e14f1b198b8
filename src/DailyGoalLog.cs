/// <summary>
/// Adds to the first log entry's count and raises the highscore when the count exceeds it.
/// </summary>
public class DailyGoalLog : WeeklyStatisticsLog<DailyGoal> {
	
	//--- Methods ---
	public void AddCount(int amount) {
		Current.Count += amount;

		//Implement Highscore
		if (Stats != null && Current.Count > Stats.Highscore) {
			Stats.Highscore = Current.Count;
		}
	}

}
