/// <summary>
/// Plain data holders. AlignedSegment stores a segment's start on the score and in the audio, its
/// length in half-beats, measures and seconds, per-measure times in audio seconds, and a
/// confidence. DiagSegment stores a begin and end index pair.
/// </summary>
public class AlignedSegment
{
	public int scoreBegHalfBeats;
	public int scoreBegRolledOutMeasureIndex;

	public int audioBegHalfBeats;
	public float audioBegSeconds;

	public int lengthHalfBeats;
	public int lengthMeasures;
	public float lengthAudioSeconds;
	public float[] scoreRolledOutMeasureTimesInAudioSec;

	/// <summary>
	/// Left at -1 when the constructor's caller omits it.
	/// </summary>
	public float confidence;

	public AlignedSegment(
		int scoreBegHalfBeats,
		int scoreBegRolledOutMeasureIndex,
		int audioBegHalfBeats,
		float audioBegSeconds,
		int lengthHalfBeats,
		int lengthMeasures,
		float lengthAudioSeconds,
		float[] scoreMeasureTimes,
		float confidence = -1)
	{
		this.scoreBegHalfBeats = scoreBegHalfBeats;
		this.scoreBegRolledOutMeasureIndex = scoreBegRolledOutMeasureIndex;
		this.audioBegHalfBeats = audioBegHalfBeats;
		this.audioBegSeconds = audioBegSeconds;
		this.lengthHalfBeats = lengthHalfBeats;
		this.lengthMeasures = lengthMeasures;
		this.lengthAudioSeconds = lengthAudioSeconds;
		// The caller's array is kept by reference, so later changes to it show through this field.
		this.scoreRolledOutMeasureTimesInAudioSec = scoreMeasureTimes;
		this.confidence = confidence;
	}
}

public class DiagSegment
{
	/// <summary>
	/// The -1 defaults are always replaced, because the only constructor assigns both fields.
	/// </summary>
	public int beg = -1;
	public int end = -1;
	public DiagSegment(int beg, int end)
	{
		this.beg = beg;
		this.end = end;
	}
}
