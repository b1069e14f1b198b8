/// <summary>
/// What the song overview suggests doing next with a song.
/// </summary>
public enum SongActionType
{
	None,
	Continue,
	Play,
	Practice,
	Master,
	Troubleshoot,
	Record,
	StopRecording,
	Skip
}
