/// <summary>
/// The singing pitch range of a song, sent by the server under "pitch_range" in the song's meta
/// section (NowPlayingData.PitchRange). Nothing reads its values yet.
/// </summary>
public class PitchRangeData
{
}
