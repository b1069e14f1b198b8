using System;
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Deserialized version of "interactive-video" json format.
/// </summary>
public class InteractiveVideoMetaData : VersionedStructure
{
    public string InitialVideo { get; set; }
    //Group actions by video/scene, listed by their names/ids (Exactly what the key says!)
    public Dictionary<string, SceneData> VideoData { get; set; }
    public int FormatVersion { get; set; }
}

/// <summary>
/// Contains the events happening on a scene of a video lesson
/// </summary>
public class SceneData
{
    public string VideoFilename { get; set; }
    public LessonVideoFlags VideoOptions { get; set; }
    public int VideoWidth { get; set; }
    public int VideoHeight { get; set; }
    public string OnEndVideoAction { get; set; }
    public List<EventData> Events { get; set; }
}

/// <summary>
/// Data on an individual event. Each event may contain multiple actions
/// and a period in which it is playing.
/// </summary>
public class EventData
{
    /// <summary>
    /// Times are offsets within the scene's video.
    /// </summary>
    public TimeSpan EventStart { get; set; }
    public TimeSpan EventEnd { get; set; }
    public TimeSpan LoopStart { get; set; }
    public TimeSpan LoopDuration { get; set; }
    public List<TimeSpan> PauseOffsets { get; set; }
    /// <summary>
    /// Each payload below is optional and is null when the JSON leaves it out.
    /// </summary>
    public List<EventActionButtonData> Options { get; set; }
    public MinigameData MiniGame { get; set; }
    public PitchDrawingData PitchDrawingData { get; set; }
    public TrainingPianoRollRangeComputer ChaseNote { get; set; }
    public List<SongSelectionData> SongSelectionData { get; set; }
    public SongSelectionData SongData { get; set; }
    public SpectrogramData SpectrogramData { get; set; }
    public GenericActionData GenericActionData { get; set; }
}

/// <summary>
/// Data on a callback to controller on a button press.
/// </summary>
public class EventActionButtonData
{
    public string ButtonTitle { get; set; }
    public bool IsFilledButton { get; set; }
    public string ButtonAction { get; set; }
}

/// <summary>
/// Data on the minigame dots event.
/// </summary>
public class MinigameData
{
    /// <summary>
    /// MIDI note numbers, which the MIDI standard limits to 0–127.
    /// </summary>
    public int LowestMidiValue { get; set; }
    public int HighestMidiValue { get; set; }
}

/// <summary>
/// Data on the pitchDrawing event.
/// </summary>
public class PitchDrawingData
{
    public TimeSpan Duration { get; set; }
}

/// <summary>
/// Data on a song playback event.
/// </summary>
public class SongSelectionData
{
    public string SongTitle { get; set; }
    public string SongId { get; set; }
    public int SongPart { get; set; }
    public string SongAction { get; set; }
}

/// <summary>
/// Data on the spectrogram exercise
/// </summary>
public class SpectrogramData
{
    public TimeSpan TimeStart { get; set; }
    public TimeSpan TimeEnd { get; set; }
    public TimeSpan SweepDuration { get; set; }
}

/// <summary>
/// Data on a group of generic actions
/// </summary>
public class GenericActionData
{
    public List<string> Actions { get; set; }
}
