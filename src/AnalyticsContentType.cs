/// <summary>
/// Distinguishes analytics content as either a song or a task.
/// </summary>
public enum AnalyticsContentType
{
	Song, 	
	Task  
}
