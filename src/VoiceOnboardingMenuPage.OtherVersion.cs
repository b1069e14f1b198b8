/*
 * Runs a voice-range onboarding in which a streamed video drives the calibration UI through timed
 * events. Show binds the evaluator into the container and shows the page. Once microphone
 * permission is granted, SetupOnboarding builds the action map, initializes the calibrator,
 * creates the video player and loads the initial video. On each frame while the video plays, the
 * current event alone receives the playback time. Its action names are dispatched through
 * actionsMap, and its completion advances to the next event. PauseVideo records the playing state
 * and position, so that the video returns to that position once the player reports prepare
 * completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Zenject;

public class VoiceOnboardingMenuPage : VoiceRangeGenericMenuPage<VoiceOnboardingMenuPage>
{
    /// <summary>
    /// The video's filename is appended directly to this base to form the stream address.
    /// </summary>
    const string InteractiveVideosURL = "https://media.example/InteractiveVideos/";
    
    /// <summary>
    /// Action names that events emit are matched against these constants; SetupActionsMap maps each
    /// one to a handler.
    /// </summary>
    const string ActionSlideDown = "SlideDown";
    const string ActionSlideUp = "SlideUp";
    const string ActionListen = "Listen";
    const string ActionRelease = "Release";
    
    [SerializeField]
    private RectTransform videoArea;
    [SerializeField]
    private UIVideoPlayer uiVideoPlayerPrefab;
    
    private IMicrophoneAccess microphoneAccess;
    private UIVideoPlayer videoPlayer;
    private Action callbackOnboarding;
    private VocalRangeTaskData taskData;
    private VideoData videoData;
    /// <summary>
    /// This is the position of currentEvent within events, reset to 0 by SetupEvents.
    /// </summary>
    private int eventIndex;
    private TimeSpan videoResumePosition;
    /// <summary>
    /// PauseVideo sets this when the video was not playing. OnEnable then skips auto-play once and
    /// clears it.
    /// </summary>
    private bool wasPaused;
    
    private List<EventData> events;
    private EventData currentEvent;
    
    private Dictionary<string, Action> actionsMap;
    
    [Inject]
    private void InjectDependencies(IMicrophoneAccess access)
    {
        microphoneAccess = access;
    }
    
    public static void Show(VocalRangeTaskData data, WelEvaluator evaluator, Action onFinished = null)
    {
        // The completed flag is ignored, so onFinished, if given, runs the same way in every case.
        Action<bool> onboardingCallback = (completed) =>
        {
            if (onFinished != null)
            {
                onFinished();
            }
        };
        
        VoiceOnboardingMenuPage instance = CreateInstance(((container) =>
        {
            container.BindInstance<WelEvaluator>(evaluator).AsSingle();
        }));
        
        // The page is shown before permission is known. SetupOnboarding shows it again once
        // permission is granted, and a denial goes to RequestMicrophonePermission instead.
        instance.ShowInstance(onboardingCallback);
        
        instance.microphoneAccess.GetPermission(true).Subscribe((unit) =>
        {
            instance.SetupOnboarding(data, onboardingCallback);
        }, (error) =>
        {
            instance.RequestMicrophonePermission();
        });
    }
    
    public void SetupOnboarding(VocalRangeTaskData data, Action<bool> callback)
    {
        SetupActionsMap();
        
        InitializeCalibrator();
        
        taskData = data;
        
        ShowInstance(callback);
        
        // The player must exist before SetupVideoData, which sets nothing when there is no player.
        videoPlayer = videoArea.InstantiateAndPrepare<UIVideoPlayer>(uiVideoPlayerPrefab);
        
        SetupVideoData(taskData.VideoData[taskData.InitialVideo]);
        
        voiceRangeVisualizer.WaitingForTask = true;
        voiceRangeVisualizer.StartWithHello();
    }
    
    private void SetupActionsMap()
    {
        actionsMap = new Dictionary<string, Action> {
            {ActionSlideDown, SlideDown},
            {ActionSlideUp, SlideUp},
            {ActionRelease, Release},
            {ActionListen, ListenTask}
        };
    }

    private void SetupVideoData(VideoData data)
    {
        // Without a player, videoData and events are left unchanged too.
        if(videoPlayer == null)
            return;
        
        // With a null filename, the stream settings are skipped but videoData and events are still
        // set from data.
        if (data.VideoFilename != null)
        {
            videoPlayer.StreamURL = InteractiveVideosURL + data.VideoFilename;
            // The float cast avoids integer division; for example, 1920 by 1080 gives about 1.78
            // rather than 1.
            videoPlayer.AspectRatio = (float)data.VideoWidth / data.VideoHeight;
            videoPlayer.ControlsDisabled = true;
            videoPlayer.OnPlaybackEnd.AddListener(VideoEnded);
        }

        videoData = data;
        SetupEvents();
    }

    private void SetupEvents()
    {
        eventIndex = 0;
        // Only the first event gets listeners here; EventCompleted wires each following event as
        // the previous one finishes.
        events = VideoEventParser.ParseEvents(videoData.Events);

        if (events != null && events.Count > 0)
        {
            currentEvent = events[0];
            currentEvent.SetupListeners(ActionTriggered, EventCompleted);
        }
    }
    
    void VideoEnded()
    {
        // Reaching the end of the video reports false, whereas a confirmed exit in OnBackPressed
        // reports true.
        AnalyticsSender.SendVoiceCalibrationResults(false);
        Close();
    }

    protected override void TaskCompleted()
    {
        base.TaskCompleted();
        
        // ListenTask paused the video for the task, so completing the task puts the visualizer
        // back into waiting and resumes playback.
        voiceRangeVisualizer.WaitingForTask = true;
        videoPlayer.OnPlayButtonPressed();
        
        AnalyticsSender.SendVoiceCalibrationLevelStart(taskIndex);
    }

    public override void ResetPressed()
    {
        AnalyticsSender.SendVoiceCalibrationLevelRedo(taskIndex);
        
        base.ResetPressed();
        
        // Clearing any pending resume keeps an earlier saved position from overriding the restart
        // at zero.
        RevertPauseVideo();
        videoPlayer.CurrentPlaybackTime = TimeSpan.FromSeconds(0);
        videoPlayer.OnPlayButtonPressed();
        
        // Reloading the initial video data also restarts the event list at index 0.
        SetupVideoData(taskData.VideoData[taskData.InitialVideo]);
        voiceRangeVisualizer.WaitingForTask = true;
        voiceRangeVisualizer.StartWithHello();
    }
    
    protected override void CalibrationCompleted(int minValue, int maxValue)
    {
        minMidiValue = minValue;
        maxMidiValue = maxValue;
        
        voiceRangeVisualizer.WaitingForTask = true;
        voiceRangeVisualizer.ResetUI(null);
        
        SaveCurrentRange();
    }
    
    public override void OnBackPressed()
    {
        PauseVideo();
        
        // Choice 0 is "Yes". Only that choice runs the base back handling and sends the results;
        // "No" just dismisses the popup.
        GenericChoicePopup.Show("Exit calibration",
            "Vocal range calibration is not finished\nAre you sure you want to exit?",
            new[] {"Yes", "No"},
            (choice) =>
            {
                if (choice == 0)
                {
                    base.OnBackPressed();
                    AnalyticsSender.SendVoiceCalibrationResults(true);
                }
            }, false);
    }

    public override void AudioSetupPressed()
    {
        PauseVideo();
        base.AudioSetupPressed();
    }
    
    private void PauseVideo()
    {
        // If the video was paused for a listen task, WaitingForTask is false, so the video stays
        // paused after it prepares again.
        videoPlayer.PlayOnPrepare = voiceRangeVisualizer.WaitingForTask;
        wasPaused = !videoPlayer.IsPlaying;
        videoResumePosition = videoPlayer.CurrentPlaybackTime;
        // ResumeVideo removes itself on its first run, so the saved position is restored only
        // once.
        videoPlayer.OnPrepareCompleted.AddListener(ResumeVideo);
    }
    
    private void RevertPauseVideo()
    {
        videoPlayer.PlayOnPrepare = true;
        wasPaused = false;
        videoResumePosition = TimeSpan.FromSeconds(0);
        videoPlayer.OnPrepareCompleted.RemoveListener(ResumeVideo);
    }
    
    private void OnEnable()
    {
        // Re-enabling the page resumes playback unless the video was already paused when
        // PauseVideo ran.
        if (videoPlayer != null && !wasPaused)
        {
            videoPlayer.OnPlayButtonPressed();
        }
        
        wasPaused = false;
    }

    public void OnContinueCalibration()
    {
        microphoneAccess.GetPermission(true).Subscribe((unit) =>
        {
            // The static Instance is used here rather than this object.
            MenuPage<VoiceOnboardingMenuPage>.Instance.InitializeCalibrator();
        }, (error) =>
        {
            MenuPage<VoiceOnboardingMenuPage>.Instance.RequestMicrophonePermission();
        });
    }
    
    protected override void Update()
    {
        base.Update();
        
        // Unity's object truth test is false both for null and for a destroyed player.
        if(videoPlayer)
        {
            UpdateEvents();
        }
    }
    
    private void UpdateEvents()
    {
        // Events advance only while the video plays, so a paused video also freezes event timing.
        if(!videoPlayer.IsPlaying)
        {
            return;
        }
        
        if (currentEvent != null)
        {
            currentEvent.Update(videoPlayer.CurrentPlaybackTime);
        }
  
    }
    
    private void ActionTriggered(string actionName)
    {
        // Action names without a mapped handler are ignored.
        if(actionsMap.ContainsKey(actionName))
        {
            actionsMap[actionName]();
        }
    }
    
    private void EventCompleted()
    {
        eventIndex++;
        
        // After the last event, currentEvent becomes null and UpdateEvents does nothing more.
        if (eventIndex < events.Count)
        {
            currentEvent = events[eventIndex];
            currentEvent.SetupListeners(ActionTriggered, EventCompleted);
        }
        else
        {
            currentEvent = null;
        }
    }
    
    private void ResumeVideo()
    {
        videoPlayer.OnPrepareCompleted.RemoveListener(ResumeVideo);
        videoPlayer.CurrentPlaybackTime = videoResumePosition;
    }
    
    private void ListenTask()
    {
        // Pausing the video and clearing WaitingForTask hands control to the visualizer until
        // TaskCompleted resumes playback.
        videoPlayer.OnPauseButtonPressed();
        voiceRangeVisualizer.WaitingForTask = false;
    }
    
    private void SlideDown()
    {
        // Input is ignored while the indicator slides; the Release action clears the flag again.
        ignoreInput = true;
        voiceRangeVisualizer.SlideToBottom(1.5f);
    }
    
    private void SlideUp()
    {
        ignoreInput = true;
        voiceRangeVisualizer.SlideToTop(1.5f);
    }
    
    private void Release()
    {
        ignoreInput = false;
        voiceRangeVisualizer.ResetIndicator(String.Empty);
    }
}
