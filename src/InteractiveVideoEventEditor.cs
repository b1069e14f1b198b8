/*
 * Keeps an in-memory VideoTaskData model of interactive video events, keyed by a bare video name
 * taken from the Url of an edition in EditorData.Videos. AddVideoIfNeeded registers the edition at
 * CurrentSelectedVideo, while lookups, deletion, event creation and SetVideoEndAction use the
 * edition at CurrentVideoEdition. Every Create* method goes through CreateNewBaseEvent, which
 * rewrites CurrentEvent or appends a new event, and then attaches its own payload. VideoTaskData
 * must first be set by ImportData or CreateJson, because the other methods dereference it. Save
 * writes the model to the desktop as JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class InteractiveVideoEventEditor
{


	/// <summary>
	/// Index into EditorData.Videos for event lookup, creation, deletion and the end action. An
	/// index outside the list makes GetCurrentVideoEdition return null.
	/// </summary>
	public int CurrentVideoEdition;
	/// <summary>
	/// Index into EditorData.Videos used by AddVideoIfNeeded and by GetCurrentVideoFilename when no
	/// edition is passed. It can differ from CurrentVideoEdition.
	/// </summary>
	public int CurrentSelectedVideo;
    public VideoEditorData EditorData;

	// create event
	public delegate void EventCreationDelegate(TimeSpan start, TimeSpan end, int eventIndex);
	/// <summary>
	/// Raised after an event's times are set. eventIndex is its position in the video's Events
	/// list, so a new event gets the list count from before the add.
	/// </summary>
	public event EventCreationDelegate OnEventCreated;

	public delegate void EventDeletionDelegate(int eventIndex);
	/// <summary>
	/// Raised after removal, with the index the event held before it was removed.
	/// </summary>
	public event EventDeletionDelegate OnEventDeleted;

	public VideoTaskData VideoTaskData;
	/// <summary>
	/// When non-null, the next Create* call rewrites this event in place instead of appending a new
	/// one.
	/// </summary>
	public InteractiveVideoEvent CurrentEvent;

	public void ImportData(string json)
    {
        Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        object formatVersionValue;
        data.TryGetValue("FormatVersion", out formatVersionValue);
        int formatVersion = Convert.ToInt32(formatVersionValue);
        // Replaces any existing model with the deserialized JSON.
        VideoTaskData = JsonConvert.DeserializeObject<VideoTaskData>(json);
    }

	public void CreateJson()
    {
		// Starts an empty model at format version 1. VideoData stays null until AddVideoIfNeeded
		// runs.
		VideoTaskData = new VideoTaskData();
		VideoTaskData.FormatVersion = 1;
    }

	/// <summary>
	/// Drops the length of the fixed prefix from the Url, then the directory and extension. For
	/// example, prefix + "Lesson1/intro.mp4" gives "intro". Substring throws if the Url is shorter
	/// than the prefix. The result is the key in VideoTaskData.VideoData.
	/// </summary>
	public string GetCurrentVideoFilename(VideoEdition videoEdition = null)
	{
		if(videoEdition == null)
		{
			videoEdition = GetCurrentSelectedVideoEdition();
		}
		string baseUrl = "https://media.example/InteractiveVideos/";
		string editorFilename = videoEdition.Url.Substring(baseUrl.Length);
		// extract filename from editorFilename
		System.IO.FileInfo fi = new System.IO.FileInfo(editorFilename);
		string videoName = fi.Name.Replace(fi.Extension, string.Empty);
		return videoName;
	}

	public int FindVideoIndex(string videoFilename)
	{
		// Returns -1 when no edition's derived name matches. If two Urls give the same name, the
		// first in the list wins.
		return EditorData.Videos.FindIndex(v => GetCurrentVideoFilename(v) == videoFilename);
	}

    public VideoEdition GetCurrentVideoEdition()
    {
        // The range check returns null instead of throwing for an index such as -1.
        if (CurrentVideoEdition >= 0 && CurrentVideoEdition < EditorData.Videos.Count)
        {
            var videoEdition = EditorData.Videos[CurrentVideoEdition];
            return videoEdition;
        }
        return null;
    }

    public VideoEdition GetCurrentSelectedVideoEdition()
	{
		if (CurrentSelectedVideo >= 0 && CurrentSelectedVideo < EditorData.Videos.Count)
		{
			var videoEdition = EditorData.Videos[CurrentSelectedVideo];
			return videoEdition;
		}
        return null;
	}

	public VideoData GetCurrentVideoData(string currentVideoFilename)
	{
		// Returns null when this video has not been registered in VideoTaskData, or nothing has
		// been registered yet.
		if (VideoTaskData.VideoData == null)
		{
			return null;
		}
		VideoData videoData;
    	// TryGetValue leaves videoData null when the name is not registered.
    	VideoTaskData.VideoData.TryGetValue(currentVideoFilename, out videoData);
		return videoData;
	}

    /// <summary>
    /// Adds the selected video under its derived name only when that name is missing. It returns
    /// true only if this call added the entry. The first registration into an empty model also sets
    /// InitialVideo.
    /// </summary>
    public bool AddVideoIfNeeded(TimeSpan videoDuration)
    {
		var currentVideoEdition = GetCurrentSelectedVideoEdition();
		string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);

		if (VideoTaskData.VideoData == null)
		{
            VideoTaskData.VideoData = new Dictionary<string, VideoData>();
			VideoTaskData.InitialVideo = currentVideoFilename;
        }
        VideoData videoData;
        if(VideoTaskData.VideoData.ContainsKey(currentVideoFilename))
        {
            videoData = VideoTaskData.VideoData[currentVideoFilename];
        }
        else
        {
            videoData = new VideoData();
        }

		// Checked before any insertion, so the result reports whether this call created the entry.
		// An existing entry keeps its stored settings.
		bool isVideoCreated = VideoTaskData.VideoData.ContainsKey(currentVideoFilename);
		if(!isVideoCreated)
		{
			string baseUrl = "https://media.example/InteractiveVideos/";
			// VideoFilename keeps the path after the prefix, with its extension, while the
			// dictionary key is the bare name.
			string editorFilename = currentVideoEdition.Url.Substring(baseUrl.Length);
			videoData.VideoFilename = editorFilename;
            videoData.VideoWidth = 1920;
            videoData.VideoHeight = 1080;
			videoData.OnEndVideoAction = null;
    		videoData.VideoOptions = LessonVideoFlags.HasWideVideo | LessonVideoFlags.HasCloseupVideo;

            VideoTaskData.VideoData[currentVideoFilename] = videoData;
	    }

		return !isVideoCreated;
    }

    /// <summary>
    /// Scans in list order and returns the first event whose range contains videoTime, with both
    /// ends inclusive. Events at 10–20s and 20–30s give the first one at exactly 20s. It returns
    /// null when there is no edition, no registered video or no events.
    /// </summary>
    public InteractiveVideoEvent GetCurrentEvent(TimeSpan videoTime)
    {
		var currentVideoEdition = GetCurrentVideoEdition();
		if (currentVideoEdition == null)
		{
			return null;
		}
        string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);
		VideoData videoData = GetCurrentVideoData(currentVideoFilename);
		InteractiveVideoEvent currentEvent = null;
	    if (videoData == null || videoData.Events == null)
		{
			return currentEvent;
		}
        for (var i = 0; i < videoData.Events.Count; i++)
        {
            if (videoTime >= videoData.Events[i].EventStart && videoTime <= videoData.Events[i].EventEnd)
            {
                currentEvent = videoData.Events[i];
                break;
            }
        }

        return currentEvent;
    }

    /// <summary>
    /// Returns the first event in list order that starts at or after videoTime, skipping the passed
    /// instance. Because the scan follows list order, the result is the earliest upcoming event
    /// only when Events is kept in start order.
    /// </summary>
    public InteractiveVideoEvent GetNextEvent(TimeSpan videoTime, InteractiveVideoEvent skip = null)
    {
		var currentVideoEdition = GetCurrentVideoEdition();
        string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);
		VideoData videoData = GetCurrentVideoData(currentVideoFilename);
        InteractiveVideoEvent nextEvent = null;
	    if (videoData.Events == null)
		{
			return nextEvent;
		}
        for (var i = 0; i < videoData.Events.Count; i++)
        {
            if (videoData.Events[i].EventStart >= videoTime && videoData.Events[i] != skip)
            {
                nextEvent = videoData.Events[i];
                break;
            }
        }

        return nextEvent;
    }

    /// <summary>
    /// Uses the same inclusive range test as GetCurrentEvent. The break removes only the first
    /// matching event, and each later event's index drops by one.
    /// </summary>
    public void DeleteEventOnOffset(TimeSpan videoTime)
    {
        var currentVideoEdition = GetCurrentVideoEdition();
		string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);
		VideoData videoData = GetCurrentVideoData(currentVideoFilename);
	    if (videoData.Events == null)
		{
			return;
		}
        for (int index = 0; index < videoData.Events.Count; index++)
        {
            if (videoTime >= videoData.Events[index].EventStart && videoTime <= videoData.Events[index].EventEnd)
            {
                videoData.Events.RemoveAt(index);
                if (OnEventDeleted != null)
                {
                    OnEventDeleted(index);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Shared core of every Create* method. The video at CurrentVideoEdition must already be
    /// registered, because videoData is dereferenced. Fields set earlier on a reused CurrentEvent,
    /// such as another payload, are not cleared here.
    /// </summary>
    private InteractiveVideoEvent CreateNewBaseEvent(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, TimeSpan loopStart, TimeSpan eventEndTime)
    {
		var currentVideoEdition = GetCurrentVideoEdition();
		string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);
		VideoData videoData = GetCurrentVideoData(currentVideoFilename);

	    if (videoData.Events == null)
	    {
			videoData.Events = new List<InteractiveVideoEvent>();
		}

		InteractiveVideoEvent eventData = CurrentEvent;
	    var eventIndex = -1;
	    if (eventData == null)
	    {
            eventData = new InteractiveVideoEvent();
	        eventIndex = videoData.Events.Count;
	        videoData.Events.Add(eventData);
	    }
        else
        {
	        // If CurrentEvent is not in this video's list, IndexOf gives -1, and that value is
	        // what OnEventCreated receives.
	        eventIndex = videoData.Events.IndexOf(eventData);
	    }

        eventData.EventStart = start;
        eventData.EventEnd = end;
        eventData.LoopStart = loopStart;

        // A null offsets list is replaced with an empty one so that readers can iterate without
        // checking.
        if (pauseOffsets != null)
        {
            eventData.PauseOffsets = pauseOffsets;
        }
        else
        {
            eventData.PauseOffsets = new List<TimeSpan>();
        }

        // A loop exists only when loopStart lies strictly inside (start, end). Its end is
        // eventEndTime clamped into [start, end]. For example, start 10s, end 30s, loopStart 15s
        // and eventEndTime 40s clamp to 30s, giving 15s.
        if ((loopStart > start) &&
            (loopStart < end))
        {
            eventData.LoopDuration = TimeSpan.FromSeconds(UnityEngine.Mathf.Clamp(eventEndTime.ToSeconds(), start.ToSeconds(), end.ToSeconds())) - loopStart;
        }
        else
        {
            eventData.LoopDuration = TimeSpan.Zero;
	    }

	    if (OnEventCreated != null)
	    {
	        // Fires before the caller attaches its payload, so listeners see the times and offsets
	        // but not the options, minigame or other data.
	        OnEventCreated(start, end, eventIndex);
	    }

        return eventData;
    }

    public void CreateMultipleChoiceAction(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, TimeSpan loopStart, TimeSpan eventEndTime, VideoEditorOptionsEventMenuPage.AddButtonData[] buttons)
    {
        var eventData = CreateNewBaseEvent(start, end, pauseOffsets, loopStart, eventEndTime);

        // Replaces any earlier options, with one option per button in array order.
        eventData.Options = new List<InteractiveVideoOption>();
        for (var i = 0; i < buttons.Length; i++)
        {
            var actionData = new InteractiveVideoOption();
            actionData.ButtonTitle = buttons[i].Name;
            actionData.IsFilledButton = buttons[i].Filled;
            actionData.ButtonAction = buttons[i].Action;
            eventData.Options.Add(actionData);
        }
    }

    public void CreateMinigameAction(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, TimeSpan loopStart, TimeSpan eventEndTime)
    {
        var eventData = CreateNewBaseEvent(start, end, pauseOffsets, loopStart, eventEndTime);

        var minigameData = new InteractiveVideoMiniGame();
        eventData.MiniGame = minigameData;
    }

    public void CreatePitchDrawingAction(TimeSpan start, TimeSpan end, TimeSpan drawingDuration)
    {
        // Pitch drawing gets no pause offsets and no loop.
        var eventData = CreateNewBaseEvent(start, end, null, TimeSpan.Zero, TimeSpan.Zero);

        var pitchDrawerData = new InteractiveVideoPitchDrawerData();
        eventData.PitchDrawingData = pitchDrawerData;
        eventData.PitchDrawingData.Duration = drawingDuration;
    }

    public void CreateChaseNote(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, MidiInfo[] midiInfo)
    {
        var eventData = CreateNewBaseEvent(start, end, pauseOffsets, TimeSpan.Zero, TimeSpan.Zero);

        VoiceChaseData voiceChaseData = new VoiceChaseData();
        voiceChaseData.Steps = new List<VoiceChaseStepData>();
        VoiceChaseStepData stepData = new VoiceChaseStepData();
        stepData.Type = VoiceChaseStepType.WaitForMidi;
        // Copies the MIDI array into a single WaitForMidi step.
        stepData.MidiInfo = new List<MidiInfo>(midiInfo);

        voiceChaseData.Steps.Add(stepData);
        eventData.ChaseNote = voiceChaseData;
    }

    public void CreateSpectrogramAction(TimeSpan start, TimeSpan end, TimeSpan drawingStart, TimeSpan drawingEnd, TimeSpan sweepDuration)
    {
        var eventData = CreateNewBaseEvent(start, end, null, TimeSpan.Zero, TimeSpan.Zero);

        var spectrogramData = new SpectrogramData();
        eventData.SpectrogramData = spectrogramData;

        // Clamps the drawing window into the event bounds. With an event of 5–15s, a drawingStart
        // of 2s becomes 5s.
        eventData.SpectrogramData.TimeStart = TimeSpan.FromSeconds(UnityEngine.Mathf.Clamp(drawingStart.ToSeconds(), start.ToSeconds(), end.ToSeconds()));
	    eventData.SpectrogramData.TimeEnd = TimeSpan.FromSeconds(UnityEngine.Mathf.Clamp(drawingEnd.ToSeconds(), start.ToSeconds(), end.ToSeconds()));
        eventData.SpectrogramData.SweepDuration = sweepDuration;
	}

    public void CreateSongSelectAction(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, List<SongSelectionData> songData)
    {
        var eventData = CreateNewBaseEvent(start, end, pauseOffsets, TimeSpan.Zero, TimeSpan.Zero);

        // Stores the caller's list itself, so later changes to that list show up in the event.
        eventData.SongSelectionData = songData;
    }

	public void SetVideoEndAction(string action)
	{
		var currentVideoEdition = GetCurrentVideoEdition();
		string currentVideoFilename = GetCurrentVideoFilename(currentVideoEdition);

		// The indexer throws if the video has not been registered through AddVideoIfNeeded.
		VideoTaskData.VideoData[currentVideoFilename].OnEndVideoAction = action;
    }

	public void CreateGenericActionAction(TimeSpan start, TimeSpan end, List<TimeSpan> pauseOffsets, List<string> callbackParams)
	{
        var eventData = CreateNewBaseEvent(start, end, pauseOffsets, TimeSpan.Zero, TimeSpan.Zero);

		var genericActionData = new InteractiveVideoGenericActionData();
		// Actions holds the caller's list, not a copy.
		genericActionData.Actions = callbackParams;

		eventData.GenericActionData = genericActionData;
	}

    public void Save(string fileName)
	{
		// A null or empty name writes nothing.
		if(fileName != null && fileName.Length > 0)
		{
			// Generate JSON for entire file
			string FileContents = JsonConvert.SerializeObject(VideoTaskData);

			// Create a file on the computer
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			// Writes <Desktop>/<fileName>.json and replaces any file already there.
			string filePath = $"{folderPath}/{fileName}.json";
			System.IO.File.WriteAllText(filePath, FileContents);
		}
	}
}
