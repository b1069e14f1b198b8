/*
 * Drives backing track playback for a song score through a state held in the reactive AudioState,
 * and toggles the loading, progress, restart and play widgets to match. PlayOrPause and subclasses
 * request states through ChangeState. Loading and Playing pass through the paywall, the ad check
 * and, for Loading, a capo notice before SetNewState applies them. Loading fetches the track and
 * moves to Playing on success. During playback, Update fills the progress image each frame,
 * detects the end and maps audio time to a measure and beat in Position; Seek maps the other way.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlaybackController : MonoBehaviour
{
    public enum PlaybackState
    {
        Unloaded = 0,
        Loading = 1,
        Playing = 2,
        Finished = 3,
        Paused = 4,
    }

    public delegate void PauseEventHandler(TimeSpan playedTime);

    public static readonly YLog Log = new YLog("PlaybackController", YLog.Level.Info);

    /// <summary>
    /// This is static, so every instance shares it. Play stamps it, and Pause uses it to report the
    /// played time and then clears it.
    /// </summary>
    private static float? lastPlayStartedTime;

    [SerializeField] private GameObject loadingIndicator;
    [SerializeField] private GameObject statusContent;
    [SerializeField] private GameObject progressIndicator;
    [SerializeField] private GameObject restartButton;
    [SerializeField] private GameObject playLabel;
    [SerializeField] private ButtonAnimator backgroundAnimator;
    [SerializeField] private Image progressImage;
    [SerializeField] private Image playStatusImage;
    [SerializeField] private Sprite playSprite;
    [SerializeField] private Sprite pauseSprite;

    /// <summary>
    /// Seek sets this so that Update will not move Position back before the sought point while the
    /// player catches up.
    /// </summary>
    private bool playheadDetached;
    private SongAudioLink audioLink;

    protected ExerciseDataNew songAndScore;
    protected List<ChordChart.SongPartData> songPartsData;
    protected ReferenceCounted<BackingTrackSong> backingTrack;
    protected BackingTrackPlayer backingTrackPlayer;
    protected MusicScoreTimeGrid timeGrid;
    protected PlaytimeConsumer playtimeConsumer;
    protected IDisposable playtimeConsumerHandle;

    public ReactiveProperty<PlaybackState> AudioState = new ReactiveProperty<PlaybackState>(PlaybackState.Unloaded);

    [HideInInspector]
    public ReactiveProperty<MusicScorePosition> Position = new ReactiveProperty<MusicScorePosition>();

    /// <summary>
    /// The audio time where the first playback starts. Seek sets it while playback has not started,
    /// and it is applied once when the player's source is set.
    /// </summary>
    protected TimeSpan startTime = TimeSpan.Zero;

    public event PauseEventHandler PauseEvent;

    public Song Song
    {
        get { return songAndScore.Song; }
    }

    public bool PlaybackStarted
    {
        get
        {
            return AudioState.Value == PlaybackState.Playing
                || AudioState.Value == PlaybackState.Paused
                || AudioState.Value == PlaybackState.Finished;
        }
    }

    public virtual void Initialize(ExerciseDataNew songAndScoreData, MusicScoreTimeGrid musicScoreTimeGrid, List<ChordChart.SongPartData> songParts, PlaytimeConsumer playtimeConsumerSource)
    {
        songAndScore = songAndScoreData;
        audioLink = songAndScoreData.Song.SongAudioLink;
        // The component hides itself when the song has no audio link or URL.
        gameObject.SetActive(audioLink != null && audioLink.AudioURL != null);
        timeGrid = musicScoreTimeGrid;
        songPartsData = songParts;
        playtimeConsumer = playtimeConsumerSource;
        // Unloaded skips the paywall and ad gate, so the base path resets the widgets at once.
        ChangeState(PlaybackState.Unloaded);
    }

    protected virtual void OnDestroy()
    {
        CleanUpAudio();
        Disposable.SafeDispose(ref playtimeConsumerHandle);
    }

    private void CleanUpAudio()
    {
        if (backingTrackPlayer != null)
        {
            backingTrackPlayer.ClearAllAudioData();
            backingTrackPlayer = null;
        }

        AudioState.Value = PlaybackState.Unloaded;
        Disposable.SafeDispose(ref backingTrack);
    }

    public void PlayOrPause()
    {
        if (backgroundAnimator.isActiveAndEnabled)
        {
            backgroundAnimator.ScaleToOneAndDisable();
        }

        // Loading has no case, so presses while a track is loading do nothing.
        switch (AudioState.Value)
        {
            case PlaybackState.Unloaded:
                ChangeState(PlaybackState.Loading);
                break;
            case PlaybackState.Playing:
                ChangeState(PlaybackState.Paused);
                break;
            case PlaybackState.Finished:
            case PlaybackState.Paused:
                ChangeState(PlaybackState.Playing);
                break;
        }
    }

    public virtual void ChangeState(PlaybackState newState)
    {
        // Only Loading and Playing go through the paywall and AdLessonController's
        // IsPlaybackAllowed check. If the check fails, applyState is handed to ShowAd and the
        // state change waits. Other states apply at once.
        if (newState == PlaybackState.Loading || newState == PlaybackState.Playing)
        {
            if (HardPaywallMenuPage.ShouldBeShown())
            {
                HardPaywallMenuPage.Show();
                return;
            }

            Action applyState = () =>
            {
                if (newState == PlaybackState.Loading)
                {
                    CheckCapoAndSetNewState(newState);
                }
                else
                {
                    SetNewState(newState);
                }
            };

            if (AdLessonController.Instance.IsPlaybackAllowed())
            {
                applyState();
            }
            else
            {
                AdLessonController.Instance.ShowAd(applyState);
            }
        }
        else
        {
            SetNewState(newState);
        }
    }

    private void CheckCapoAndSetNewState(PlaybackState newState)
    {
        int capoHeight = songAndScore.OriginalScore.CapoHeight(songAndScore.Song.ExerciseTrackId);

        // With a capo, the state change waits for the capo notice's callback.
        if (capoHeight > 0)
        {
            SingletonBehaviour<TunerController>.Instance.ShowCapoInfo(songAndScore, capoHeight, () => SetNewState(newState));
        }
        else
        {
            SetNewState(newState);
        }
    }

    private void SetNewState(PlaybackState newState)
    {
        // The state is stored before the widgets are toggled, so PlaybackStarted already reflects
        // the new state.
        AudioState.Value = newState;

        bool isLoading = newState == PlaybackState.Loading;
        loadingIndicator.SetActive(isLoading);
        statusContent.SetActive(!isLoading);
        progressIndicator.SetActive(PlaybackStarted);
        restartButton.SetActive(PlaybackStarted);
        playLabel.SetActive(!PlaybackStarted);

        switch (AudioState.Value)
        {
            case PlaybackState.Loading:
                LoadBackingTrack();
                break;
            case PlaybackState.Playing:
                Play();
                break;
            case PlaybackState.Paused:
                Pause();
                break;
            case PlaybackState.Finished:
                Stop();
                break;
            case PlaybackState.Unloaded:
                // Unloaded only resets the widgets and triggers no audio action.
                return;
            default:
                Log.Warning("Unhandled AudioState");
                break;
        }
    }

    private void LoadBackingTrack()
    {
        if (audioLink == null || backingTrack != null)
        {
            return;
        }

        BackingTrackLoader.Load(audioLink, null, null, null)
            .Subscribe(
                track =>
                {
                    // The result is dropped if the state left Loading while the track was loading,
                    // for example after an error or a reset to Unloaded.
                    if (AudioState.Value != PlaybackState.Loading)
                    {
                        return;
                    }

                    // The stored track is disposed in CleanUpAudio.
                    backingTrack = track.Reference();
                    ChangeState(PlaybackState.Playing);
                },
                error =>
                {
                    GenericErrorPopup.Show("No backing track available for this song.", null);
                    ChangeState(PlaybackState.Unloaded);
                })
            .AddTo(this);
    }

    private void Play()
    {
        if (backingTrack == null)
        {
            return;
        }

        playStatusImage.sprite = pauseSprite;
        // Pause reads this stamp to compute the played time.
        lastPlayStartedTime = Time.time;
        playtimeConsumerHandle = playtimeConsumer.StartConsumingPlaytime();
        StartAudioPlayback();
    }

    protected virtual void StartAudioPlayback()
    {
        if (backingTrackPlayer == null)
        {
            // The player is created on the first play only, with its source and start position set
            // then. Later plays resume where the player stopped.
            backingTrackPlayer = gameObject.AddComponent<BackingTrackPlayer>();
            backingTrackPlayer.SetAudioSource(backingTrack, false);
            backingTrackPlayer.SeekPlaybackPosition(startTime, true);
        }

        backingTrackPlayer.Play(true);
    }

    protected virtual void Pause()
    {
        if (backingTrackPlayer != null)
        {
            backingTrackPlayer.Pause();
        }

        playStatusImage.sprite = playSprite;

        // Time is reported only when a play start was stamped, so a second Pause in a row reports
        // nothing. For example, Play at Time.time 10 and Pause at 25 reports 15 seconds.
        if (lastPlayStartedTime.HasValue)
        {
            if (PauseEvent != null)
            {
                PauseEvent(TimeSpan.FromSeconds(Time.time - lastPlayStartedTime.Value));
            }

            lastPlayStartedTime = null;
            Disposable.SafeDispose(ref playtimeConsumerHandle);
        }
    }

    private void Stop()
    {
        // Finished pauses and then rewinds to the start.
        Pause();
        Restart();
    }

    public virtual void Restart()
    {
        if (AudioState.Value == PlaybackState.Unloaded || AudioState.Value == PlaybackState.Loading)
        {
            return;
        }

        if (backingTrackPlayer != null)
        {
            backingTrackPlayer.SeekPlaybackPosition(TimeSpan.Zero, true);
        }

        progressImage.fillAmount = 0f;
        // Setting (-1,-1) first makes sure subscribers are notified even when Position is already
        // (0,0), because ReactiveProperty skips equal values.
        Position.Value = new MusicScorePosition(-1, -1);
        Position.Value = new MusicScorePosition(0, 0);
    }

    public virtual void Seek(int measure, int beat, int beatsPerMeasure)
    {
        // The beat is scaled by 4/beatsPerMeasure: beat 1 in a 4-beat measure gives 1.0, and beat
        // 3 in a 6-beat measure gives 2.0. The division is in double, so a beatsPerMeasure of 0
        // yields infinity or NaN instead of throwing.
        double beatTime = beat * 4d / beatsPerMeasure;
        TimeSpan audioTime = timeGrid.GetAudioTimeForMusicScoreTime(measure, beatTime);

        // Before playback starts, or with no player, the time is kept in startTime for the
        // player's first use.
        if (backingTrackPlayer != null && PlaybackStarted)
        {
            backingTrackPlayer.SeekPlaybackPosition(audioTime, true);
        }
        else
        {
            startTime = audioTime;
        }

        playheadDetached = true;
        Position.Value = new MusicScorePosition(measure, beat);
    }

    private void Update()
    {
        // This runs only while Playing, with a player whose song length is known.
        if (AudioState.Value == PlaybackState.Playing && backingTrackPlayer != null && backingTrackPlayer.SongLength > TimeSpan.Zero)
        {
            float currentSeconds = (float)backingTrackPlayer.CurrentPlaybackPosition.TotalSeconds;
            float lengthSeconds = (float)backingTrackPlayer.SongLength.TotalSeconds;

            if (lengthSeconds > 0f)
            {
                progressImage.fillAmount = currentSeconds / lengthSeconds;
            }

            if (currentSeconds >= lengthSeconds)
            {
                // Reaching the end moves to Finished, which pauses and rewinds.
                ChangeState(PlaybackState.Finished);
            }

            if (timeGrid != null)
            {
                UpdateTimeGridPosition();
            }
        }
    }

    private void UpdateTimeGridPosition()
    {
        int measure, beat;

        if (!timeGrid.GetMusicScoreTimeForAudioTime(backingTrackPlayer.CurrentPlaybackPosition, out measure, out beat))
        {
            // When the grid can't map the current time, Position keeps its last value.
            return;
        }

        MusicScorePosition newPosition = new MusicScorePosition(measure, beat);

        if (playheadDetached)
        {
            MusicScorePosition currentPosition = Position.Value;

            // While detached, only a position strictly after the sought one is accepted, and
            // accepting it ends the detachment. After seeking to measure 5 beat 2, a reported 5,1
            // is ignored and 5,3 is taken.
            if (newPosition.Measure > currentPosition.Measure || newPosition.Measure == currentPosition.Measure && newPosition.Beat > currentPosition.Beat)
            {
                playheadDetached = false;
                Position.Value = newPosition;
            }
        }
        else
        {
            Position.Value = newPosition;
        }
    }
}
