/*
 * Data classes that carry an interactive video lesson task as the lesson scripts provide it. A
 * task names its first video and maps video keys to per-video data. Each video lists timed events,
 * and each event can carry an optional payload: button options, a mini game range, pitch drawing
 * or spectrogram spans, a chase note, or song data. The classes only hold values and contain no
 * logic.
 */
using System.Collections.Generic;

/// <summary>
/// A lesson task whose data the lesson scripts give; each kind of task (e.g. an interactive video)
/// derives from it with its own data.
/// </summary>
public abstract class LuaTask
{
}

public class InteractiveVideoLuaTask : LuaTask
{
	public string InitialVideo
	{
		get;
		set;
	}

	/// <summary>
	/// The keys are video keys. The selection page builds one lesson button per key and labels it
	/// with the text after the key's last underscore.
	/// </summary>
	public Dictionary< string, LessonVideoData > VideoData
	{
		get;
		set;
	}
}

public class LessonVideoData
{
	public string VideoFilename
	{
		get;
		set;
	}

	public LessonVideoFlags VideoOptions
	{
		get;
		set;
	}

	public int VideoWidth
	{
		get;
		set;
	}

	public int VideoHeight
	{
		get;
		set;
	}

	public string OnEndVideoAction
	{
		get;
		set;
	}

	/// <summary>
	/// May be null. The editor page checks for null before it draws one indicator per event, in
	/// list order.
	/// </summary>
	public List< VideoEvent > Events
	{
		get;
		set;
	}
}

public class VideoEvent
{
	/// <summary>
	/// The editor page reads EventStart and EventEnd as seconds and scales them against the video
	/// duration to place each event's indicator.
	/// </summary>
	public float EventStart
	{
		get;
		set;
	}

	public float EventEnd
	{
		get;
		set;
	}

	public float LoopStart
	{
		get;
		set;
	}

	public float LoopDuration
	{
		get;
		set;
	}

	public List< float > PauseOffsets
	{
		get;
		set;
	}

	public List< VideoEventOption > Options
	{
		get;
		set;
	}

	public MiniGameData MiniGame
	{
		get;
		set;
	}

	public PitchDrawingEventData PitchDrawingData
	{
		get;
		set;
	}

	public TrainingPianoRollRangeComputer ChaseNote
	{
		get;
		set;
	}

	public List< SongEventData > SongSelectionData
	{
		get;
		set;
	}

	public SongEventData SongData
	{
		get;
		set;
	}

	public SpectrogramEventData SpectrogramData
	{
		get;
		set;
	}
}

public class VideoEventOption
{
	public string ButtonTitle
	{
		get;
		set;
	}

	public bool IsFilledButton
	{
		get;
		set;
	}

	public string ButtonAction
	{
		get;
		set;
	}
}

public class MiniGameData
{
	public int LowestMidiValue
	{
		get;
		set;
	}

	public int HighestMidiValue
	{
		get;
		set;
	}
}

public class PitchDrawingEventData
{
	public float TimeStart
	{
		get;
		set;
	}

	public float TimeEnd
	{
		get;
		set;
	}
}

public class SongEventData
{
	public string SongTitle
	{
		get;
		set;
	}

	public string SongId
	{
		get;
		set;
	}

	public int SongPart
	{
		get;
		set;
	}

	public string SongAction
	{
		get;
		set;
	}
}

public class SpectrogramEventData
{
	public float TimeStart
	{
		get;
		set;
	}

	public float TimeEnd
	{
		get;
		set;
	}

	public float SweepDuration
	{
		get;
		set;
	}
}
