/// <summary>
/// State of today's daily lesson as the server reports it: not started, under way, or done.
/// </summary>
public enum DailyLessonStatusCode
{
	Available,
	Ongoing,
	Completed
}
