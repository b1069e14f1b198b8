/*
 * Plays one swappable IPlaybackSource inside Unity, with a FakePlaybackSource standing in whenever
 * no song is loaded. SetAudioSource turns a song into a source: an mp3 becomes a time-stretching
 * or native file source, while edited and deck songs supply their own. It installs the source
 * through SetSourceWrapper and keeps a counted reference to the song. Each frame, Update advances
 * the volume fade, refreshes the smoothed position, jumps back to the loop start once the loop end
 * is passed, and raises PlaybackStateChanged when the state differs from the last one seen. Seeks
 * reset the smoother, set the position at once and are pushed to SeekRequested.
 */
using System;
using UnityEngine;
using UniRx;
using DSP;
using LanleTor;

/// <summary>
/// Plays the backing track in Unity 
/// </summary>
public class BackingTrackPlayer : MonoBehaviour, IBackingTrackPlayer, IBackingTrackStateProvider
{
    public BackingTrackPlayer() { }

    public event Action<PlaybackState> PlaybackStateChanged;
    /// <summary>
    /// Raised only from the PlaybackSpeed setter, when PlaybackSourceAudible flips across a speed
    /// change.
    /// </summary>
    public event Action<bool> PlaybackAudibleChanged;

    /// <summary>
    /// Its Update result is written to the source volume every frame, so a fade started in Play
    /// runs on its own.
    /// </summary>
    private LinearFader volumeFader;
    /// <summary>
    /// Bound to one source, so it is rebuilt whenever the source is replaced.
    /// </summary>
    protected PlaybackPositionSmoother playbackPosFilter;

    protected TimeSpan loopStartTime = TimeSpan.Zero;
    protected TimeSpan loopEndTime = TimeSpan.FromDays(1d); /// Needs to be initialized to the maximum valye <see cref="SongLength"/> can produce

    /// <summary>
    /// Stream that pushes events of new seek positions when <see cref="SeekPlaybackPosition(TimeSpan, bool)"/> is called
    /// </summary>
    private readonly Subject<TimeSpan> seekRequestsSubject = new Subject<TimeSpan>();
    public IObservable<TimeSpan> SeekRequested { get { return seekRequestsSubject.AsObservable(); } }

    /// <summary>The playhead's jumps: the seek positions.</summary>
    public IObservable<TimeSpan> PlayheadJumped { get { return SeekRequested; } }

    /// <summary>PlaybackStateChanged as a stream.</summary>
    public IObservable<PlaybackState> PlaybackStates
    {
        // Each read builds a new observable; it adds its handler to the event on subscribe and
        // removes it on dispose.
        get { return Observable.FromEvent<PlaybackState>(h => PlaybackStateChanged += h, h => PlaybackStateChanged -= h); }
    }

    private const float Volume = 1.0f;

    /// <summary>
    /// Released before a new song's reference is taken, and again in OnDestroy and
    /// ClearAllAudioData.
    /// </summary>
    private ReferenceCounted<BackingTrackSong> backingTrack;
    protected IPlaybackSource playbackSource = new FakePlaybackSource();  // To prevent null pointer exceptions, initialize with FakePlaybackSource

    public bool Mute
    {
        get { return playbackSource.Mute; }
        set { playbackSource.Mute = value; }
    }

    public bool Loop { get; set; }

    /// <summary>
    /// Playback speed multiplier
    /// 1 = normal speed
    /// </summary>

    public double PlaybackSpeed
    {
        get { return playbackSource.PlaybackSpeed; }
        protected set
        {
            // Read before the change so the event fires only when audibility actually differs
            // afterwards.
            var wasAudible = PlaybackSourceAudible;
            // Cached for SongStartTime, e.g. speed 0.5 gives 2, so half a second of song spans one
            // real second.
            PlaybackSpeedInverse = 1.0 / value;
            playbackSource.PlaybackSpeed = value;
            if (PlaybackAudibleChanged != null && PlaybackSourceAudible != wasAudible)
            {
                PlaybackAudibleChanged(PlaybackSourceAudible);
            }
        }
    }
    public double PlaybackSpeedInverse { get; private set; }

    protected int transposeSemitonesBackingField;
    public int TransposeSemitones
    {
        get { return transposeSemitonesBackingField; }
        set
        {
            transposeSemitonesBackingField = value;

            // Only the time-stretching source takes a pitch; other sources just keep the stored
            // value.
            var source = playbackSource as TimeStretchingFilePlaybackSource;
            if (source != null)
            {
                source.PitchRatio = PitchUtility.RatioFromSemitones(value);
            }
        }
    }

    public virtual PlaybackState PlaybackState
    {
        // Null only once OnDestroy has disposed a disposable source.
        get { return playbackSource != null ? playbackSource.PlaybackState : PlaybackState.NotLoaded; }
    }

    public virtual TimeSpan LoopStartTime
    {
        get { return loopStartTime; }
        set { loopStartTime = value; }
    }

    public virtual TimeSpan LoopEndTime
    {
        get { return loopEndTime; }
        set { loopEndTime = value; }
    }

    /// <summary>The range played over and over while looping; null when not looping.</summary>
    public TimeRange? PlaybackLoopRange
    {
        get { return Loop ? TimeRange.FromStartAndEnd(LoopStartTime, LoopEndTime) : (TimeRange?)null; }
    }

    /// <summary>
    /// Current playback position
    /// </summary>
    public TimeSpan CurrentPlaybackPosition { get; private set; }

    /// <summary>
    /// Current avTime playback position
    /// </summary>
    public TimeSpan CurrentPlaybackPositionInAir { get; private set; }

    /// <summary>
    /// Song Start DSP time when the beat started playiing
    /// </summary>
    public DSPTime SongStartTime { get; private set; }

    public TimeSpan SongLength { get { return playbackSource.Duration; } }

    public bool PlaybackSourceAudible
    {
        get
        {
            var youtubeSource = playbackSource as YouTubePlaybackSource;
            // Only a YouTube source can report itself inaudible; every other source counts as
            // audible.
            return youtubeSource == null || youtubeSource.CurrentlyAudible;
        }
    }

    /// <summary>
    /// A source that is not IDisposable is left untouched and keeps its reference.
    /// </summary>
    protected static void DisposeSourceIfApplicable(ref IPlaybackSource source)
    {
        if (source is IDisposable)
        {
            ((IDisposable)source).Dispose();
            source = null;
        }
    }

    protected virtual void Awake()
    {
        // Goes through the setter so PlaybackSpeedInverse starts at 1; at this point the source is
        // still the fake one.
        PlaybackSpeed = 1f;
        volumeFader = new LinearFader(Volume);
        playbackPosFilter = new PlaybackPositionSmoother(playbackSource);
        Loop = false;
    }

    private void OnDestroy()
    {
        // The song reference goes first, then the source.
        Disposable.SafeDispose(ref backingTrack);
        DisposeSourceIfApplicable(ref playbackSource);
    }

    public virtual void ClearAllAudioData()
    {
        Disposable.SafeDispose(ref backingTrack);
    }

    public bool HasAudioTrackLoaded()
    {
        return !(playbackSource is FakePlaybackSource);
    }

    public void SetAudioSource(ReferenceCounted<BackingTrackSong> newSong, bool useStretching = true)
    {
        // The same reference, including null for null, changes nothing.
        if (newSong == backingTrack)
        {
            return;
        }
        // Falling back to the fake source while backingTrack still names the old song lets
        // SetSourceWrapper dispose a source built for an old mp3.
        SetSourceWrapper(null);
        IPlaybackSource newPlaybackSource = null;
        if (newSong != null)
        {
            newPlaybackSource = newSong.Target.Match<IPlaybackSource,
            BackingTrackSong,
            Mp3Song,
            EditedSong,
            DeckSourceSong>(
          mp3Song =>
          {
              IPlaybackSource ret;
              // The song's audio file is swapped for the result of its Clone before being wrapped.
              mp3Song.AudioFile = (NativeAudioFile)mp3Song.AudioFile.Clone();
              if (useStretching)
              {
                  ret = new TimeStretchingFilePlaybackSource(new System.Collections.Generic.List<NativeAudioFile> { mp3Song.AudioFile }, true);
              }
              else
              {
                  ret = new NativeAudioFilePlaybackSource(mp3Song.AudioFile);
              }
              return ret;
          },
            editedSong => editedSong.PlaybackSource,
            deckSourceSong => deckSourceSong.PlaybackSource,

              wav =>
              {
                  // This branch yields null, so SetSourceWrapper installs a FakePlaybackSource.
                  return null;
          });
        }

        SetSourceWrapper(newPlaybackSource);
        // The new reference is taken after the source is installed, so later swaps check ownership
        // against the new song.
        Disposable.SafeDispose(ref backingTrack);
        if (newSong != null)
        {
            backingTrack = newSong.Reference();
        }
    }

    protected virtual void SetSourceWrapper(IPlaybackSource playbackSource)
    {
        var oldSource = this.playbackSource;
        this.playbackSource = playbackSource != null ? playbackSource : new FakePlaybackSource();
        playbackPosFilter = new PlaybackPositionSmoother(this.playbackSource);
        // A source built here for an mp3 song is this player's own, so it is disposed when replaced.
        if (oldSource != this.playbackSource && backingTrack != null && backingTrack.Target is Mp3Song)
        {
            DisposeSourceIfApplicable(ref oldSource);
        }
    }

    public virtual void Play(bool smoothFadeIn = false)
    {
        if (smoothFadeIn)
        {
            // Start off from volume zero, and fade in from there
            playbackSource.Volume = volumeFader.SetValue(0f, true);
            volumeFader.Start(Volume, 1f);
        }
        else
        {
            playbackSource.Volume = volumeFader.SetValue(Volume, true);
        }
        playbackSource.Play();
    }

    public virtual void Pause()
    {
        playbackSource.Pause();
    }

    public virtual void SeekPlaybackPosition(TimeSpan playbackPosition, bool canBePaused)
    {
        playbackSource.SeekTo(playbackPosition, canBePaused);
        // Cleared so estimates from before the jump do not pull the new position back.
        playbackPosFilter.Reset();
        SetCurrentPlaybackPosition(playbackPosition);
        // Recomputes the position and SongStartTime now instead of waiting for the next Update.
        UpdateCurrentPlaybackPosition(); // To increase responsiveness

        // Pushed last, so subscribers read the updated position.
        seekRequestsSubject.OnNext(playbackPosition);
    }

    public void SetPlaybackSpeed(float newSpeed)
    {
        PlaybackSpeed = newSpeed;
    }

    private void Update()
    {
        UpdateVolumeFade();
        UpdateCurrentPlaybackPosition();

        // Strictly past the end; with the default end of one day, the jump back does not trigger.
        if (Loop && CurrentPlaybackPosition > loopEndTime)
        {
            OnLoopEndReached();
        }

        if (PlaybackState != previousPlaybackState)
        {
            OnPlaybackStateChanged();
        }
    }

    protected virtual void OnLoopEndReached()
    {
        SeekPlaybackPosition(loopStartTime, true);
    }

    private PlaybackState previousPlaybackState;
    protected virtual void OnPlaybackStateChanged()
    {
        // Stored before raising so a handler that reads the state does not see a change again.
        previousPlaybackState = PlaybackState;
        if (PlaybackStateChanged != null) PlaybackStateChanged(PlaybackState);
    }

    private void UpdateVolumeFade()
    {
        playbackSource.Volume = volumeFader.Update();
    }

    protected void UpdateCurrentPlaybackPosition()
    {
        if (playbackPosFilter == null)
        {
            return;
        }

        var songPosition = playbackPosFilter.CalculatePositionEstimate();
        // A null estimate keeps the last position.
        if (songPosition != null) SetCurrentPlaybackPosition(songPosition.Value);

        // Real time elapsed equals song position times the inverse speed, e.g. 10 s at speed 2
        // began 5 s of DSP time ago.
        SongStartTime = DSPTime.Now - CurrentPlaybackPosition.ScaleBy(PlaybackSpeedInverse); ;
    }

    private void SetCurrentPlaybackPosition(TimeSpan playbackPosition)
    {
        CurrentPlaybackPosition = playbackPosition;
        // Latency is in real time, so it is scaled to song time, e.g. 100 ms at speed 2 puts the
        // heard audio 200 ms behind.
        CurrentPlaybackPositionInAir = CurrentPlaybackPosition - playbackSource.ConstantOutputLatency.ScaleBy(PlaybackSpeed); ;

    }
}
