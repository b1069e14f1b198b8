/// <summary>
/// A playback state together with the position reached in it (beat and measure), as the chord
/// chart follows them while a song plays.
/// </summary>
public class PlaybackStateAndPosition<TState, TBeat, TMeasure>
{
	public PlaybackStateAndPosition(TState state, TBeat beat, TMeasure measure)
	{
		State = state;
		Beat = beat;
		Measure = measure;
	}

	public TState State { get; private set; }

	public TBeat Beat { get; private set; }

	public TMeasure Measure { get; private set; }
}
