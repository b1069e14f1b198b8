using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

/// <summary>
/// The interactive-video editor's working data: the catalogue of videos (EditorData), the lesson
/// being written (VideoTaskData, one scene a video key) and the event the edit panels work on.
/// Times are video times; pause times come in as absolute times and are stored as offsets from the
/// event's start.
/// </summary>
public class VideoEditorDataHandler
{
    // "Lesson_a.mp4" and "Lesson_b.mp4" are the closeup and wide cuts of one scene "Lesson".
    private static readonly Regex CutSuffix = new Regex(@"_(.{1})\.", RegexOptions.RightToLeft | RegexOptions.IgnoreCase);

    public event Action<TimeSpan, TimeSpan, int> OnEventCreated;
    public event Action<int> OnEventDeleted;

    public InteractiveVideoEditorData EditorData;
    public InteractiveVideoMetaData VideoTaskData = new InteractiveVideoMetaData();
    public EventData CurrentEvent;
    public int CurrentSelectedVideo;
    public int CurrentVideoEdition;

    public void CreateNewLesson()
    {
        VideoTaskData = new InteractiveVideoMetaData();
        CurrentEvent = null;
    }

    public VideoDataDetails GetSelectedVideo()
    {
        return VideoAt(CurrentSelectedVideo);
    }

    public VideoDataDetails GetCurrEditedVideo()
    {
        return VideoAt(CurrentVideoEdition);
    }

    /// <summary>The video whose events are being edited.</summary>
    public VideoDataDetails GetEvent()
    {
        return GetCurrEditedVideo();
    }

    /// <summary>Index in the catalogue of the video with this key, or -1.</summary>
    public int GetVideoId(string videoKey)
    {
        if (EditorData == null || EditorData.Videos == null)
            return -1;
        return EditorData.Videos.FindIndex(video => VideoKey(video) == videoKey);
    }

    /// <summary>The key of the given video (the selected one when null).</summary>
    public string UpdateVideoKey(VideoDataDetails video)
    {
        return VideoKey(video ?? GetSelectedVideo());
    }

    /// <summary>
    /// Adds a scene for the selected video to the lesson unless it has one; true when it was added.
    /// The first scene added becomes the lesson's initial video.
    /// </summary>
    public bool UpdateVideoTime(TimeSpan time)
    {
        var video = GetSelectedVideo();
        var key = VideoKey(video);
        if (VideoTaskData.VideoData == null)
        {
            VideoTaskData.VideoData = new Dictionary<string, SceneData>();
            VideoTaskData.InitialVideo = key;
        }

        if (VideoTaskData.VideoData.ContainsKey(key))
            return false;

        VideoTaskData.VideoData[key] = new SceneData
        {
            // The cut letter becomes a placeholder: "Lesson_a.mp4" is stored as "Lesson{0}.mp4".
            VideoFilename = CutSuffix.Replace(FileName(video.Url), "{0}."),
            VideoWidth = 1920,
            VideoHeight = 1080,
            OnEndVideoAction = null,
            VideoOptions = LessonVideoFlags.HasCloseupVideo | LessonVideoFlags.HasWideVideo
        };
        return true;
    }

    public string GetVideoTaskJson(VideoDataDetails video)
    {
        return JsonConvert.SerializeObject(SceneOf(video));
    }

    public SceneData ParseVideoTask(string json)
    {
        return JsonConvert.DeserializeObject<SceneData>(json) ?? new SceneData();
    }

    /// <summary>The first event of the edited video whose range holds the time, or null.</summary>
    public EventData GetEventAt(TimeSpan time)
    {
        var scene = SceneOf(GetCurrEditedVideo());
        if (scene == null || scene.Events == null)
            return null;
        return scene.Events.Find(e => time >= e.EventStart && time <= e.EventEnd);
    }

    public void DeleteEventAt(TimeSpan time)
    {
        var scene = SceneOf(GetCurrEditedVideo());
        if (scene == null || scene.Events == null)
            return;
        var index = scene.Events.FindIndex(e => time >= e.EventStart && time <= e.EventEnd);
        if (index < 0)
            return;
        scene.Events.RemoveAt(index);
        OnEventDeleted?.Invoke(index);
    }

    /// <summary>What the edited video does when it ends, e.g. "[completion]:1".</summary>
    public void SetEndCommand(string command)
    {
        SceneOf(GetCurrEditedVideo()).OnEndVideoAction = command;
    }

    public void UpdateCurrentEvent(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, TimeSpan loopStart,
        TimeSpan loopEnd, VideoEditorOptionsEventMenuPage.ButtonData[] buttons)
    {
        var videoEvent = SaveEvent(start, end, pauseTimes, loopStart, loopEnd);
        videoEvent.Options = new List<EventActionButtonData>();
        foreach (var button in buttons)
        {
            videoEvent.Options.Add(new EventActionButtonData
            {
                ButtonTitle = button.Name,
                IsFilledButton = button.Filled,
                ButtonAction = button.Action
            });
        }
    }

    public void SavePitchRangeChallenge(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, TimeSpan loopStart,
        TimeSpan loopEnd)
    {
        SaveEvent(start, end, pauseTimes, loopStart, loopEnd).MiniGame = new MinigameData();
    }

    public void SavePitchDrawerTimes(TimeSpan start, TimeSpan end, TimeSpan duration)
    {
        SaveEvent(start, end, null, TimeSpan.Zero, TimeSpan.Zero).PitchDrawingData = new PitchDrawingData { Duration = duration };
    }

    public void SetChaseTheNoteData(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, TrainingPianoRollMidiValue[] notes)
    {
        // The notes are kept as one step that waits for them in order.
        var step = new TrainingPianoRollStepVisualization { MidiInfo = new List<TrainingPianoRollMidiValue>(notes) };
        SaveEvent(start, end, pauseTimes, TimeSpan.Zero, TimeSpan.Zero).ChaseNote =
            new TrainingPianoRollRangeComputer { Steps = new List<TrainingPianoRollStepVisualization> { step } };
    }

    public void AddSpectrogramEvent(TimeSpan start, TimeSpan end, TimeSpan drawStart, TimeSpan drawEnd, TimeSpan sweepDuration)
    {
        SaveEvent(start, end, null, TimeSpan.Zero, TimeSpan.Zero).SpectrogramData = new SpectrogramData
        {
            TimeStart = Clamp(drawStart, start, end),
            TimeEnd = Clamp(drawEnd, start, end),
            SweepDuration = sweepDuration
        };
    }

    public void AddSongSelectionEvent(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, List<SongSelectionData> songs)
    {
        SaveEvent(start, end, pauseTimes, TimeSpan.Zero, TimeSpan.Zero).SongSelectionData = songs;
    }

    public void OnSaveGenericEvent(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, List<string> actions)
    {
        SaveEvent(start, end, pauseTimes, TimeSpan.Zero, TimeSpan.Zero).GenericActionData = new GenericActionData { Actions = actions };
    }

    /// <summary>Writes the lesson as "&lt;name&gt;.json" on the desktop; an empty name writes nothing.</summary>
    public void SaveInfo(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return;
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        File.WriteAllText(Path.Combine(folder, fileName + ".json"), JsonConvert.SerializeObject(VideoTaskData));
    }

    /// <summary>
    /// Writes the times into CurrentEvent (an edit) or into a new event added to the edited video,
    /// and reports it to OnEventCreated with its index.
    /// </summary>
    private EventData SaveEvent(TimeSpan start, TimeSpan end, List<TimeSpan> pauseTimes, TimeSpan loopStart, TimeSpan loopEnd)
    {
        var scene = SceneOf(GetCurrEditedVideo());
        if (scene.Events == null)
            scene.Events = new List<EventData>();

        var videoEvent = CurrentEvent;
        int index;
        if (videoEvent == null)
        {
            videoEvent = new EventData { PauseOffsets = new List<TimeSpan>() };
            index = scene.Events.Count;
            scene.Events.Add(videoEvent);
        }
        else
        {
            index = scene.Events.IndexOf(videoEvent);
        }

        videoEvent.EventStart = start;
        videoEvent.EventEnd = end;
        videoEvent.LoopStart = loopStart;
        // No pauses given keeps the ones the event had.
        if (pauseTimes != null && pauseTimes.Count > 0)
            videoEvent.PauseOffsets = pauseTimes.ConvertAll(pause => pause - start);
        // A loop counts only when it starts inside the event; it ends at the event's end at the latest.
        videoEvent.LoopDuration = loopStart > start && loopStart < end ? Clamp(loopEnd, start, end) - loopStart : TimeSpan.Zero;

        OnEventCreated?.Invoke(start, end, index);
        return videoEvent;
    }

    private SceneData SceneOf(VideoDataDetails video)
    {
        if (video == null || VideoTaskData.VideoData == null)
            return null;
        VideoTaskData.VideoData.TryGetValue(VideoKey(video), out var scene);
        return scene;
    }

    private VideoDataDetails VideoAt(int index)
    {
        if (EditorData == null || EditorData.Videos == null || index < 0 || index >= EditorData.Videos.Count)
            return null;
        return EditorData.Videos[index];
    }

    /// <summary>"…/Lesson_a.mp4" gives the key "Lesson".</summary>
    private static string VideoKey(VideoDataDetails video)
    {
        if (video == null)
            return null;
        return Path.GetFileNameWithoutExtension(CutSuffix.Replace(FileName(video.Url), "."));
    }

    private static string FileName(string url)
    {
        return url.Substring(url.LastIndexOf('/') + 1);
    }

    private static TimeSpan Clamp(TimeSpan value, TimeSpan min, TimeSpan max)
    {
        return value < min ? min : value > max ? max : value;
    }
}
