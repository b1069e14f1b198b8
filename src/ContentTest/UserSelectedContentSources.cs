namespace ContentTest
{
	/// <summary>
	/// The files a user picked for one piece of content: the backing track, the score, the click
	/// file (clicks.txt, may be empty) and the score's track to play.
	/// </summary>
	public interface UserSelectedContentSources
	{
		string BackingTrackPath { get; }
		string ScorePath { get; }
		int TrackId { get; }
		string ClickFilePath { get; }
	}
}
