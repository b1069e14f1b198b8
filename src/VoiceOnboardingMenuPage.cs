/*
 * Runs the voice-range page as an onboarding lesson: a video plays and pauses at set times so the
 * user can finish voice tasks before it resumes. Show builds the page and checks the device range
 * requirement, then either loads the lesson's first video or opens in demo mode without video.
 * Each frame, Update passes the playback time to UpdateEvents, which pauses when playback crosses
 * the next pause time. TaskCompleted resumes playback. When the current event's pauses run out,
 * ProcessEvents appends the pause times of the next event that has a MiniGame. The pause list and
 * indices are shared between these methods, and ResetPressed rewinds them together.
 */
using UniRx;
using UnityEngine;

public class VoiceOnboardingMenuPage : VoiceRangeGenericMenuPage<VoiceOnboardingMenuPage>
{
    public static void Show( InteractiveVideoLuaTask taskData, Drasaren.WelEvaluator.WelEvaluator wel, System.Action callback = null )
    {
        MenuPage<VoiceOnboardingMenuPage>.CreateInstance( container =>
            container.BindInstance( wel ).AsSingle() );

        // If the requirement check fails, the page opens in demo mode with the microphone overlay
        // and no video is set up. In both paths the bool result is dropped before the callback is
        // invoked.
        RangeRequirementChecker.GetDeviceRangeRequirementResult( true ).Subscribe(
            _ => MenuPage<VoiceOnboardingMenuPage>.Instance.SetupOnboarding( taskData, _1 => callback?.Invoke() ),
            _ =>
            {
                MenuPage<VoiceOnboardingMenuPage>.Instance.ShowInstance( _1 => callback?.Invoke(), true );
            } );
    }

	public void SetupOnboarding(InteractiveVideoLuaTask taskData, System.Action<bool> callback)
	{
		this.taskData = taskData;
		// ShowInstance runs Open, which creates voiceRangeVisualizer, so it must come before the
		// visualizer is used below.
		MenuPage<VoiceOnboardingMenuPage>.Instance.ShowInstance(callback);
		SetupVideoData(this.taskData.VideoData[this.taskData.InitialVideo]);
		voiceRangeVisualizer.WaitingForTask = true;
		voiceRangeVisualizer.StartWithHello();
	}

	public void SetupVideoData(LessonVideoData videoData)
	{
        if (videoPlayer == null)
            return;

        // A fresh list is created on every call, so pause times from an earlier setup are dropped.
        pauseTimes = new System.Collections.Generic.List<System.TimeSpan>();
        if (videoData.VideoFilename != null)
        {
            videoPlayer.StreamURL = InteractiveVideosURL + videoData.VideoFilename;
            // The float cast keeps the division fractional, so 1920/1080 gives about 1.78 rather
            // than 1.
            videoPlayer.AspectRatio = (float) videoData.VideoWidth / videoData.VideoHeight;
            videoPlayer.OnPlayButtonPressed();
            videoPlayer.ControlsDisabled = true;
            videoPlayer.OnPlaybackEnd.AddListener(VideoEnded);
        }

        this.videoData = videoData;
        ProcessEvents();
	}

	public void VideoEnded()
	{
	    Close();
    }

	public override void TaskCompleted()
	{
	    base.TaskCompleted();
		voiceRangeVisualizer.WaitingForTask = true;
        videoPlayer.OnPlayButtonPressed();
	}

	public override void ResetPressed()
	{
	    base.ResetPressed();
	    // The tracking state is zeroed before SetupVideoData so that ProcessEvents starts again
	    // from the first event.
	    videoPlayer.CurrentPlaybackTime = System.TimeSpan.FromSeconds(0.0);
	    videoPlayer.OnPlayButtonPressed();
        previousCurrentTimespan = System.TimeSpan.FromSeconds(0);
        pauseIndex = 0;
        eventIndex = 0;
	    eventsCompleted = false;
	    SetupVideoData(taskData.VideoData[taskData.InitialVideo]);
		voiceRangeVisualizer.WaitingForTask = true;
	    voiceRangeVisualizer.StartWithHello();
	}

	/// <summary>
	/// Unlike the base version, this override shows no result label and writes the range straight
	/// to the settings without a save prompt.
	/// </summary>
	public override void CalibrationCompleted(int minMidiValue, int maxMidiValue)
	{
		this.minMidiValue = minMidiValue;
		this.maxMidiValue = maxMidiValue;
		voiceRangeVisualizer.WaitingForTask = true;
		voiceRangeVisualizer.ResetMeter();
		voiceRangeVisualizer.ResetUI(null);
        PrivarenSettings.VoiceLowestMidiValue = minMidiValue;
        PrivarenSettings.VoiceHighestMidiValue = maxMidiValue;
        PrivarenSettings.IsFirstVoiceCalibrationDone = true;
	}

	protected override void Update()
	{
		base.Update();
		UpdateEvents(videoPlayer.CurrentPlaybackTime);
	}

	private void UpdateEvents(System.TimeSpan currentTimespan)
	{
	    if (!videoPlayer.IsPlaying)
	        return;

	    // A pause fires only on the frame where playback crosses the pause time (previous ≤ pause
	    // < current), so each pause happens once. With no pause times, neither branch runs.
	    if (pauseTimes.Count > 0 &&
	        previousCurrentTimespan <= pauseTimes[pauseIndex] && currentTimespan > pauseTimes[pauseIndex])
	    {
	        videoPlayer.OnPauseButtonPressed();
	        voiceRangeVisualizer.WaitingForTask = false;
	    }
	        
	    else if (!eventsCompleted && pauseTimes.Count > 0 && currentTimespan > pauseTimes[pauseIndex])
	    {
	        pauseIndex++;
	        if (pauseIndex >= pauseTimes.Count)
	        {
	            pauseIndex = pauseTimes.Count - 1;
	            ProcessEvents();
	        }
        }

	    previousCurrentTimespan = currentTimespan;
    }

	private void ProcessEvents()
    {
	    // Completion is only marked on a call made after eventIndex has already moved past the
	    // last event.
	    if (eventIndex >= videoData.Events.Count)
	    {
	        eventsCompleted = true;
        }

		// Events without a MiniGame are skipped. Only the first matching event is loaded, and
		// eventIndex moves just past it.
		for (int i = eventIndex; i < videoData.Events.Count; i ++)
	    {
            if (videoData.Events[i].MiniGame != null)
	        {
	            VideoEvent interactiveVideoEvent = videoData.Events[i];

	            eventIndex = i + 1;
	            System.Collections.Generic.List<float> pauseOffsets = interactiveVideoEvent.PauseOffsets;
	            for (int j = 0; j < pauseOffsets.Count; j++)
	            {
					// Pause times are absolute from the start of the video. For example,
					// EventStart 10 with offsets [2, 5] adds 12 s and 15 s.
					pauseTimes.Add(System.TimeSpan.FromSeconds(
	                    interactiveVideoEvent.EventStart + pauseOffsets[j]));
	            }

	            pauseIndex = 0;
				break;
	        }
	    }
    }
    
    private const string InteractiveVideosURL =
        "https://videos.example/InteractiveVideos/";
    
    private const string WideVideoFileSuffix = "_W";
    
    [SerializeField]
    private UIVideoPlayer videoPlayer = null;
    private System.Action callbackOnboarding = null;
    private InteractiveVideoLuaTask taskData = null;
    private LessonVideoData videoData = null;
    private System.Collections.Generic.List<System.TimeSpan> pauseTimes = null;
    /// <summary>
    /// The playback time from the previous frame, used to detect the crossing of a pause time.
    /// </summary>
    private System.TimeSpan previousCurrentTimespan = System.TimeSpan.FromSeconds(0);
    private int pauseIndex = 0;
    private int eventIndex = 0;
    private bool eventsCompleted = false;
}
