/*
 * Holds the editor's working copy of per-video event data, keyed by a video name derived from each
 * video's URL. Two indices pick videos from EditorData: one for the video being edited, used by
 * the event methods, and one for the selected video, used when adding videos. Create methods share
 * CreateVideoEvent, which either edits CurrentEvent in place or appends a new event, then attach
 * one kind of payload. Subscribers hear about creations and deletions by index. The whole
 * VideoTaskData round-trips through Newtonsoft JSON.
 */
using System.Collections.Generic;

public class InteractiveVideoInfo
{
    public delegate void EventCreatedHandler(float eventStart, float eventEnd, int eventIndex);
    public delegate void EventDeletedHandler(int eventIndex);

    public event EventCreatedHandler OnEventCreated;
    public event EventDeletedHandler OnEventDeleted;

    /// <summary>
    /// Index into EditorData.Videos for the video whose events are edited. Out-of-range values make
    /// GetCurrentEditingVideo return null.
    /// </summary>
    public int CurrentVideoEdition;
    public int CurrentSelectedVideo;

    public VideoEditorData EditorData;
    public VideoTaskData VideoTaskData;
    /// <summary>
    /// When non-null, the next Create* call overwrites this event instead of appending a new one.
    /// </summary>
    public VideoEvent CurrentEvent;

    public void LoadInfo(string json)
    {
        VideoTaskData = Newtonsoft.Json.JsonConvert.DeserializeObject<VideoTaskData>(json);
    }

    public void ResetVideoTaskInfo()
    {
        VideoTaskData = new VideoTaskData();
    }

    /// <summary>
    /// Strips the fixed URL prefix, replaces each "_" plus one character before a dot with just the
    /// dot, then drops the directory and extension. For example, prefix + "set/intro_a.mp4" becomes
    /// "set/intro.mp4", then "intro". This name is the key into VideoTaskData.VideoData.
    /// </summary>
    public string GetVideoName(Video targetVideo = null)
    {
        if(targetVideo == null)
        {
            targetVideo = GetSelectedVideo();
        }

        string filename = regex.Replace(targetVideo.Url.Substring(VIDEO_URL_PREFIX.Length), ".");
        System.IO.FileInfo info = new System.IO.FileInfo(filename);
        string callbackdata = info.Name.Replace(info.Extension, string.Empty);

        return callbackdata;
    }

    /// <summary>
    /// Returns the index of the first video whose derived name equals the argument, or -1 if none
    /// does.
    /// </summary>
    public int SelectVideo(string json)
    {
        return EditorData.Videos.FindIndex(x => GetVideoName(x) == json);
    }

    public Video GetCurrentEditingVideo()
    {
        if(CurrentVideoEdition >= 0 && CurrentVideoEdition < EditorData.Videos.Count)
        {
            Video video = EditorData.Videos[CurrentVideoEdition];

            return video;
        }

        return null;
    }

    public Video GetSelectedVideo()
    {
        if(CurrentSelectedVideo >= 0 && CurrentSelectedVideo < EditorData.Videos.Count)
        {
            Video video = EditorData.Videos[CurrentSelectedVideo];

            return video;
        }

        return null;
    }

    public VideoData GetVideoData(string videoFilename)
    {
        VideoTaskData.VideoData.TryGetValue(videoFilename, out var videoData);

        return videoData;
    }

    /// <summary>
    /// Registers the selected video under its derived name and returns true only if it was not
    /// already present. The first video ever added, when the dictionary is still null, also becomes
    /// InitialVideo.
    /// </summary>
    public bool AddVideo(float progress)
    {
        Video video = GetSelectedVideo();
        string videoFilename = GetVideoName(video);

        if(VideoTaskData.VideoData == null)
        {
            VideoTaskData.VideoData = new Dictionary<string, VideoData>();
            VideoTaskData.InitialVideo = videoFilename;
        }

        VideoData videoData;

        if (VideoTaskData.VideoData.ContainsKey(videoFilename))
        {
            videoData = VideoTaskData.VideoData[videoFilename];
        }
        else
        {
            videoData = new VideoData();
        }

        bool alreadyAdded = VideoTaskData.VideoData.ContainsKey(videoFilename);

        if (!alreadyAdded)
        {
            // Here the suffix is replaced by "{0}.", so "set/intro_a.mp4" is stored as
            // "set/intro{0}.mp4", leaving a format placeholder where the suffix was.
            string targetfile = regex.Replace(video.Url.Substring(VIDEO_URL_PREFIX.Length), "{0}.");

            videoData.VideoFilename = targetfile;
            videoData.VideoWidth = 1920;
            videoData.VideoHeight = 1080;
            videoData.OnEndVideoAction = null;
            videoData.VideoOptions = LessonVideoFlags.HasCloseupVideo | LessonVideoFlags.HasWideVideo;
            
            VideoTaskData.VideoData[videoFilename] = videoData;
        }

        return !alreadyAdded;
    }

    /// <summary>
    /// Returns the first event in list order whose inclusive [EventStart, EventEnd] contains
    /// progress. If events overlap, the earlier list entry wins. Returns null if no video, data or
    /// events exist.
    /// </summary>
    public VideoEvent GetEvent(float progress)
    {
        Video video = GetCurrentEditingVideo();

        if(video == null)
        {
            return null;
        }

        string videoFilename = GetVideoName(video);
        VideoData videoData = GetVideoData(videoFilename);

        VideoEvent videoEvent = null;

        if(videoData == null || videoData.Events == null)
        {
            return videoEvent;
        }

        for (int i = 0; i < videoData.Events.Count; i++)
        {
            if (progress >= videoData.Events[i].EventStart && progress <= videoData.Events[i].EventEnd)
            {
                videoEvent = videoData.Events[i];
                break;
            }
        }

        return videoEvent;
    }

    /// <summary>
    /// Returns the first event in list order starting at or after progress, skipping omittedEvent.
    /// Events are appended and never sorted here, so this is the first match in the list, not
    /// necessarily the nearest in time.
    /// </summary>
    public VideoEvent GetNextEvent(float progress, VideoEvent omittedEvent=null)
    {
        Video video = GetCurrentEditingVideo();

        if(video == null)
        {
            return null;
        }

        string videoFilename = GetVideoName(video);
        VideoData videoData = GetVideoData(videoFilename);

        VideoEvent videoEvent = null;

        if(videoData.Events == null)
        {
            return videoEvent;
        }

        for (int i = 0; i < videoData.Events.Count; i++)
        {
            if (videoData.Events[i].EventStart >= progress && videoData.Events[i] != omittedEvent)
            {
                videoEvent = videoData.Events[i];
                break;
            }
        }

        return videoEvent;
    }

    /// <summary>
    /// Removes only the first event containing progress. OnEventDeleted receives the index it
    /// occupied before removal.
    /// </summary>
    public void RemoveEvent(float progress)
    {
        Video video = GetCurrentEditingVideo();
        string videoFilename = GetVideoName(video);
        VideoData videoData = GetVideoData(videoFilename);

        if(videoData.Events == null)
        {
            return;
        }

        for (int i = 0; i < videoData.Events.Count; i++)
        {
            if (progress >= videoData.Events[i].EventStart && progress <= videoData.Events[i].EventEnd)
            {
                videoData.Events.RemoveAt(i);

                OnEventDeleted?.Invoke(i);

                break;
            }
        }
    }

    /// <summary>
    /// If CurrentEvent is set, it is updated in place and its index comes from IndexOf, which is -1
    /// if it is not in this video's list. Otherwise a new event is appended at the end. Payloads
    /// set earlier on a reused event are not cleared here.
    /// </summary>
    private VideoEvent CreateVideoEvent(float eventStart, float eventEnd, List<float> pauseOffsets, float loopStart, float loopDuration)
    {
        Video video = GetCurrentEditingVideo();
        string videoFilename = GetVideoName(video);
        VideoData videoData = GetVideoData(videoFilename);

        if(videoData.Events == null)
        {
            videoData.Events = new List<VideoEvent>();
        }

        VideoEvent newEvent = CurrentEvent;
        int eventIndex = -1;

        if(newEvent == null)
        {
            newEvent = new VideoEvent();

            newEvent.PauseOffsets = new List<float>();

            eventIndex = videoData.Events.Count;

            videoData.Events.Add(newEvent);
        }
        else
        {
            eventIndex = videoData.Events.IndexOf(newEvent);
        }

        newEvent.EventStart = eventStart;
        newEvent.EventEnd = eventEnd;

        newEvent.LoopStart = loopStart;

        // Null or empty offsets leave the existing ones untouched, so editing an event without
        // offsets keeps its old pauses.
        if(pauseOffsets != null && pauseOffsets.Count > 0)
        {
            newEvent.PauseOffsets = pauseOffsets;
        }

        // loopDuration is clamped like an end time, then made relative to loopStart. With event
        // 10–20, loopStart 12 and loopDuration 15, the result is 15 − 12 = 3. A loop start on or
        // outside the event bounds disables the loop by storing 0.
        if(loopStart > eventStart && loopStart < eventEnd)
        {
            newEvent.LoopDuration = UnityEngine.Mathf.Clamp(loopDuration, eventStart, eventEnd) - loopStart;
        }
        else
        {
            newEvent.LoopDuration = 0;
        }

        OnEventCreated?.Invoke(eventStart, eventEnd, eventIndex);

        return newEvent;
    }

    public void CreateMenuEvent(float eventStart, float eventEnd, List<float> pauseOffsets, float loopStart, float loopDuration, VideoEditorOptionsEventMenuPage.OptionData[] optionsData)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, pauseOffsets, loopStart, loopDuration);

        // Replaces any earlier option list with one MenuOption per entry, keeping their order.
        newEvent.Options = new List<MenuOption>();

        for(int i = 0; i < optionsData.Length; i++)
        {
            MenuOption videoOption = new MenuOption();

            videoOption.ButtonTitle = optionsData[i].Name;
            videoOption.IsFilledButton = optionsData[i].Filled;
            videoOption.ButtonAction = optionsData[i].Action;

            newEvent.Options.Add(videoOption);
        }
    }

    public void CreateMiniGameEvent(float eventStart, float eventEnd, List<float> pauseOffsets, float loopStart, float loopDuration)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, pauseOffsets, loopStart, loopDuration);

        MiniGameData miniGameData = new MiniGameData();

        newEvent.MiniGame = miniGameData;
    }

    /// <summary>
    /// The drawing window is clamped into the event range. With event 10–20 and drawing 8–25, the
    /// window becomes 10–20.
    /// </summary>
    public void CreateDrawingEvent(float eventStart, float eventEnd, float drawingStart, float drawingEnd)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, null, 0f, 0f);

        PitchDrawingData pitchDrawingData = new PitchDrawingData();

        newEvent.PitchDrawingData = pitchDrawingData;
        newEvent.PitchDrawingData.TimeStart = UnityEngine.Mathf.Clamp(drawingStart, eventStart, eventEnd);
        newEvent.PitchDrawingData.TimeEnd = UnityEngine.Mathf.Clamp(drawingEnd, eventStart, eventEnd);
    }

    /// <summary>
    /// Builds a single WaitForMidi step holding a copy of the given note sequence.
    /// </summary>
    public void CreateChaseVoiceNoteEvent(float eventStart, float eventEnd, List<float> pauseOffsets, MidiNote[] noteSequence)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, pauseOffsets, 0f, 0f);

        TrainingPianoRollStepVisualization chaseNote = new TrainingPianoRollStepVisualization();

        chaseNote.Steps = new List<ChaseStep>();

        ChaseStep chaseStep = new ChaseStep();

        chaseStep.Type = ChaseStepType.WaitForMidi;
        chaseStep.MidiInfo = new List<MidiNote>(noteSequence);

        chaseNote.Steps.Add(chaseStep);

        newEvent.ChaseNote = chaseNote;
    }

    public void CreateSpectrogramEvent(float eventStart, float eventEnd, float drawingStart, float drawingEnd, float sweepDuration)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, null, 0f, 0f);

        SpectrogramData spectrogramData = new SpectrogramData();

        newEvent.SpectrogramData = spectrogramData;

        newEvent.SpectrogramData.TimeStart = UnityEngine.Mathf.Clamp(drawingStart, eventStart, eventEnd);
        newEvent.SpectrogramData.TimeEnd = UnityEngine.Mathf.Clamp(drawingEnd, eventStart, eventEnd);

        newEvent.SpectrogramData.SweepDuration = sweepDuration;
    }

    public void CreateSongSelectionEvent(float eventStart, float eventEnd, List<float> pauseOffsets, List<SongData> songSelectionData)
    {
        VideoEvent newEvent = CreateVideoEvent(eventStart, eventEnd, pauseOffsets, 0f, 0f);

        newEvent.SongSelectionData = songSelectionData;
    }

    /// <summary>
    /// Uses the dictionary indexer, so the edited video must already have been added or a
    /// KeyNotFoundException is thrown.
    /// </summary>
    public void SetCurrentClipTask(string currentTask)
    {
        Video video = GetCurrentEditingVideo();
        string videoFilename = GetVideoName(video);

        VideoTaskData.VideoData[videoFilename].OnEndVideoAction = currentTask;
    }

    /// <summary>
    /// Does nothing for a null or empty name. Otherwise it writes "&lt;name&gt;.json" to the user's
    /// Desktop, overwriting any existing file.
    /// </summary>
    public void SaveInfo(string currentFilename)
    {
        if(currentFilename != null && currentFilename.Length > 0)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(VideoTaskData);

            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            string receptacle = string.Format("{0}/{1}.json", folder, currentFilename);

            System.IO.File.WriteAllText(receptacle, json);
        }
    }

    private const string VIDEO_URL_PREFIX = "https://videos.example/public/InteractiveVideos/";
    private const string REGEX_RULESET = @"_(.{1})\.";
    public readonly System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(REGEX_RULESET, System.Text.RegularExpressions.RegexOptions.RightToLeft | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
}
