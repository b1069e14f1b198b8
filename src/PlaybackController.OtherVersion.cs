/*
 * Plays a song's backing track through a state machine held in AudioState and updates the
 * play/pause UI and the playhead Position. PlayOrPause picks the next state, and ChangeState gates
 * Loading and Playing behind a paywall, an interlude ad and a capo prompt. SetNewState then
 * updates the UI and dispatches to load, play, pause or stop. Loading fetches the clip
 * asynchronously and moves to Playing on success. While playing, Update advances the progress fill
 * and Position every frame and switches to Finished at the end. Subclasses override
 * StartAudioPlayback, Pause, Restart and Seek.
 */
using System;
using System.Collections.Generic;
using static ChordChart;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlaybackController : MonoBehaviour
{
    public static readonly YLog Log = new YLog("PlaybackController", YLog.Level.Info);

    [SerializeField]
    private GameObject loadingIndicator;
    [SerializeField]
    private GameObject statusContent;
    [SerializeField]
    private GameObject progressIndicator;
    [SerializeField]
    private GameObject restartButton;
    [SerializeField]
    private GameObject playLabel;
    [SerializeField]
    private ButtonAnimator backgroundAnimator;
    [SerializeField]
    private Image progressImage;
    [SerializeField]
    private Image playStatusImage;
    [SerializeField]
    private Sprite playSprite;
    [SerializeField]
    private Sprite pauseSprite;

    /// <summary>
    /// Seek sets this, and Update then ignores grid positions until playback moves past the seek
    /// target.
    /// </summary>
    private bool playheadDetached;

    /// <summary>
    /// Static, so it is shared by every instance. It holds Time.time of the last Play and is null
    /// when not playing. Pause uses it to report played time.
    /// </summary>
    private static float? lastPlayStartedTime;

    public ReactiveProperty<PlaybackState> AudioState = new ReactiveProperty<PlaybackState>(PlaybackState.Unloaded);
    [HideInInspector]
    public ReactiveProperty<PlaybackPosition> Position = new ReactiveProperty<PlaybackPosition>();
    private AudioLink audioLink;
    protected SongAndScore songAndScore;
    protected List<SongPartData> songPartsData;
    protected ReferenceCounted<ExtendedAudioClip> backingTrack;
    protected BackingTrackPlayer backingTrackPlayer;
    protected MusicScoreTimeGrid timeGrid;
    /// <summary>
    /// The seek target used when no player exists yet. It is applied when StartAudioPlayback
    /// creates the player.
    /// </summary>
    protected TimeSpan startTime = TimeSpan.Zero;
    protected IDisposable playtimeConsumerHandle;
    protected PlaytimeConsumer playtimeConsumer;
    protected RevenueController revenueController;

    public Song Song
    {
        get
        {
            return songAndScore.Song;
        }
    }

    /// <summary>
    /// False in Unloaded and Loading.
    /// </summary>
    public bool PlaybackStarted
    {
        get
        {
            return AudioState.Value == PlaybackState.Playing ||
                   AudioState.Value == PlaybackState.Paused ||
                   AudioState.Value == PlaybackState.Finished;
        }
    }

    public virtual void Initialize(SongAndScore songAndScoreData, MusicScoreTimeGrid grid, List<SongPartData> songParts, PlaytimeConsumer consumer, RevenueController revenue)
    {
        songAndScore = songAndScoreData;
        audioLink = songAndScoreData.Song.SongAudioLink;
        // The object is hidden when the song has no audio link or URL.
        gameObject.SetActive(audioLink != null && audioLink.AudioURL != null);
        timeGrid = grid;
        songPartsData = songParts;
        playtimeConsumer = consumer;
        revenueController = revenue;
        // Unloaded bypasses the revenue checks in ChangeState and goes straight to SetNewState.
        ChangeState(PlaybackController.PlaybackState.Unloaded);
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
            // Nulling the player makes StartAudioPlayback create a fresh one next time.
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

        // Loading has no case, so presses during loading do nothing. Finished resumes playing.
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

    public virtual void ChangeState(PlaybackState state)
    {
        // Only Loading and Playing pass the revenue gates. A shown paywall drops the change. If
        // ShowInterludeAd returns true, the change happens only when its callback re-runs
        // ChangeState with the same state.
        if (state != PlaybackState.Loading && state != PlaybackState.Playing)
        {
            SetNewState(state);
        }
        else if (revenueController.ShowEndLessonPaywall())
        {
        }
        else if (revenueController.ShowInterludeAd(() => ChangeState(state)))
        {
        }
        else if (state == PlaybackState.Loading)
        {
            // Only Loading checks the capo, so resuming from Paused never shows the capo info
            // again.
            CheckCapoAndSetNewState(state);
        }
        else
        {
            SetNewState(state);
        }
    }

    private void CheckCapoAndSetNewState(PlaybackState state)
    {
        int capo = songAndScore.Score.GetStringTuning(songAndScore.Song.ExerciseTrackId).Capo;

        if (capo > 0)
        {
            // The state change waits until the tuner invokes the callback.
            SingletonBehaviour<TunerController>.Instance.ShowCapoInfo(songAndScore, capo, () => SetNewState(state));
        }
        else
        {
            SetNewState(state);
        }
    }

    private void SetNewState(PlaybackState state)
    {
        this.AudioState.Value = state;
        // While loading, the loading indicator replaces the status content.
        bool playbackPressed = state == PlaybackState.Loading;

        this.loadingIndicator.SetActive(playbackPressed);
        this.statusContent.SetActive(!playbackPressed);

        // AudioState is already assigned at this point, so these flags reflect the new state.
        this.progressIndicator.SetActive(this.PlaybackStarted);
        this.restartButton.SetActive(this.PlaybackStarted);
        this.playLabel.SetActive(!this.PlaybackStarted);

        switch (this.AudioState.Value)
        {
            case PlaybackState.Loading:
                this.LoadBackingTrack();
                break;
            case PlaybackState.Playing:
                this.Play();
                break;
            case PlaybackState.Paused:
                this.Pause();
                break;
            case PlaybackState.Finished:
                this.Stop();
                break;
            case PlaybackState.Unloaded:
                return;
            default:
                PlaybackController.Log.Warning("Unhandled AudioState");
                break;
        }
    }

    private void LoadBackingTrack()
    {
        // Returns when a clip is already held, so a second Loading doesn't fetch again.
        if (this.audioLink == null || this.backingTrack != null)
        {
            return;
        }
        (from clip in AudioLinkPlayback.GetPlaybackClip(this.audioLink, null, null, null, VocalRemovalMode.CompleteTrack)
         where this.AudioState.Value == PlaybackState.Loading
         select clip).Subscribe<ReferenceCounted<ExtendedAudioClip>>(delegate (ReferenceCounted<ExtendedAudioClip> clip)
         {
             // The where clause drops a clip that arrives after the state has left Loading, so
             // this runs only while still loading.
             this.backingTrack = clip.Reference();
             this.ChangeState(PlaybackState.Playing);
         }, delegate (Exception error)
         {
             GenericErrorPopup.Show("No backing track available for this song.", null);
             // Going back to Unloaded lets the next press retry the load.
             this.ChangeState(PlaybackState.Unloaded);
         }).AddTo(this);
    }

    private void Play()
    {
        // Without a loaded clip, Play returns before changing the sprite or starting playtime.
        if (this.backingTrack == null)
        {
            return;
        }
        this.playStatusImage.sprite = this.pauseSprite;
        PlaybackController.lastPlayStartedTime = new float?(Time.time);
        // Pause disposes this handle.
        this.playtimeConsumerHandle = this.playtimeConsumer.StartConsumingPlaytime();
        this.StartAudioPlayback();
    }

    protected virtual void StartAudioPlayback()
    {
        if (this.backingTrackPlayer == null)
        {
            // The player is created lazily on the first play and seeded with any startTime set by
            // an earlier Seek.
            this.backingTrackPlayer = base.gameObject.AddComponent<BackingTrackPlayer>();
            this.backingTrackPlayer.SetAudioSource(this.backingTrack, false);
            this.backingTrackPlayer.SeekPlaybackPosition(this.startTime, true, false);
        }

        this.backingTrackPlayer.Play(true);
    }

    protected virtual void Pause()
    {
        if (this.backingTrackPlayer != null)
        {
            this.backingTrackPlayer.Pause(BackingTrackPlayer.PauseReason.Base);
        }
        this.playStatusImage.sprite = this.playSprite;
        // Null means no Play since the last Pause, so nothing is reported and the handle isn't
        // disposed twice. For example, playing at 10 s and pausing at 25 s reports 15 s.
        if (PlaybackController.lastPlayStartedTime != null)
        {
            if (this.PauseEvent != null)
            {
                this.PauseEvent(TimeSpan.FromSeconds((double)(Time.time - PlaybackController.lastPlayStartedTime.Value)));
            }
            PlaybackController.lastPlayStartedTime = null;
            Disposable.SafeDispose(ref this.playtimeConsumerHandle);
        }
    }

    private void Stop()
    {
        // After the end, the player sits at zero with progress cleared. The next press goes from
        // Finished to Playing and starts from the beginning.
        this.Pause();
        this.Restart();
    }

    public virtual void Restart()
    {
        // Ignored until a clip is loaded.
        if (this.AudioState.Value == PlaybackState.Unloaded || this.AudioState.Value == PlaybackState.Loading)
        {
            return;
        }
        if (this.backingTrackPlayer != null)
        {
            this.backingTrackPlayer.SeekPlaybackPosition(TimeSpan.Zero, true, false);
        }
        this.progressImage.fillAmount = 0f;
        // UniRx ReactiveProperty skips equal values, so this interim value ensures subscribers see
        // the reset even when Position was already (0,0).
        this.Position.Value = new PlaybackPosition(-1, -1);
        this.Position.Value = new PlaybackPosition(0, 0);
    }

    public virtual void Seek(int measure, int beat, int beatUnit)
    {
        // Converts the beat to quarter-note units. For example, beat 3 with beatUnit 8 gives 3*4/8
        // = 1.5, and with beatUnit 4 the beat is unchanged.
        double beatPosition = beat * 4.0 / (double)beatUnit;
        TimeSpan audioTimeForMusicScoreTime = this.timeGrid.GetAudioTimeForMusicScoreTime(measure, beatPosition);
        // Paused also counts as started. Before playback starts, the target is stored in startTime
        // instead.
        if (this.backingTrackPlayer != null && this.PlaybackStarted)
        {
            this.backingTrackPlayer.SeekPlaybackPosition(audioTimeForMusicScoreTime, true, false);
        }
        else
        {
            this.startTime = audioTimeForMusicScoreTime;
        }
        // Stops Update from snapping Position back to the old audio time before the seek takes
        // effect.
        this.playheadDetached = true;
        this.Position.Value = new PlaybackPosition(measure, beat);
    }

    private void Update()
    {
        if (this.AudioState.Value != PlaybackState.Playing || this.backingTrackPlayer == null || !(this.backingTrackPlayer.SongLength > TimeSpan.Zero))
        {
            return;
        }
        float position = (float)this.backingTrackPlayer.CurrentPlaybackPosition.TotalSeconds;
        float length = (float)this.backingTrackPlayer.SongLength.TotalSeconds;
        if (length > 0f)
        {
            this.progressImage.fillAmount = position / length;
        }
        // At the end Stop runs through Finished, which pauses and restarts.
        if (position >= length)
        {
            this.ChangeState(PlaybackState.Finished);
        }
        if (this.timeGrid != null)
        {
            this.UpdateTimeGridPosition();
        }
    }

    private void UpdateTimeGridPosition()
    {
        int measure;
        int beat;
        // When the audio time maps to no score time, Position is left unchanged.
        bool musicScoreTimeForAudioTime = this.timeGrid.GetMusicScoreTimeForAudioTime(this.backingTrackPlayer.CurrentPlaybackPosition, out measure, out beat);
        if (!musicScoreTimeForAudioTime)
        {
            return;
        }
        PlaybackPosition newPosition = new PlaybackPosition(measure, beat);
        if (this.playheadDetached)
        {
            PlaybackPosition value = this.Position.Value;
            // Example: after seeking to (5,2), a grid report of (5,1) is ignored, while (5,3) is
            // accepted and reattaches the playhead.
            if (newPosition.Measure > value.Measure || (newPosition.Measure == value.Measure && newPosition.Beat > value.Beat))
            {
                this.playheadDetached = false;
                this.Position.Value = newPosition;
            }
        }
        else
        {
            this.Position.Value = newPosition;
        }
    }

    /// <summary>
    /// Receives the time played since the last Play.
    /// </summary>
    public event PlaytimeEvent PauseEvent;

    public enum PlaybackState
    {
        Unloaded,
        Loading,
        Playing,
        Finished,
        Paused
    }

    public delegate void PlaytimeEvent(TimeSpan playtime);
}
