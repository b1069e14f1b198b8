/*
 * Plays one swappable audio source behind a player API. SetAudioSource turns reference-counted
 * track data into a source: a time-stretching multi-file source, a single native-file source, or
 * the source an external or streaming track already carries. SetSourceWrapper installs that source
 * and rebuilds the position smoother and the playhead-jump subscription. Each frame, Update
 * advances the volume fade, refreshes the smoothed and latency-adjusted positions and
 * SongStartTime, and publishes playback-state changes. On multi-track sources, volume is set per
 * track, and the lead and phase-reversed lead tracks are balanced by LeadTrackVolume.
 */
using P31.Evaluation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class BackingTrackPlayer : MonoBehaviour, IBackingTrackPlayer, IPlaybackPositionProvider, IPlaybackStateProvider
{
	/// <summary>
	/// Pause in this class ignores the reason, so a reason has an effect only through an override.
	/// </summary>
	public enum PauseReason
	{
		Base,
		Phrase
	}

	protected TimeSpan loopStartTime = TimeSpan.Zero;

	/// <summary>
	/// Defaults to one day, so with Loop on and only the start set, EvaluationLoopRange runs from
	/// the start to that one-day mark.
	/// </summary>
	protected TimeSpan loopEndTime = TimeSpan.FromDays(1.0);

	/// <summary>
	/// Starts as a FakePlaybackSource, so property reads work before any track is set;
	/// HasAudioTrackLoaded tests for this type.
	/// </summary>
	protected IPlaybackSource playbackSource = new FakePlaybackSource();

	private LinearFader volumeFader;

	protected PlaybackPositionSmoother playbackPosFilter;

	private CompositeDisposable playheadSubscriptions = new CompositeDisposable();

	/// <summary>
	/// Replays the latest state to each new subscriber and starts at Stopped.
	/// </summary>
	private readonly BehaviorSubject<PlaybackState> playbackStates = new BehaviorSubject<PlaybackState>(PlaybackState.Stopped);

	private readonly Subject<TimeSpan> playheadJumped = new Subject<TimeSpan>();

	protected int transposeSemitonesBackingField;

	private List<ReferenceCounted<BackingTrackData>> backingTracks;

	private PlaybackState previousPlaybackState;

	private const float Volume = 1f;

	private float leadTrackVolume;

	public TimeSpan CurrentPlaybackPosition { get; private set; }

	public TimeSpan CurrentPlaybackPositionInAir { get; private set; }

	public DSPTime SongStartTime { get; private set; }

	public IObservable<PlaybackState> PlaybackStates => playbackStates;

	public event Action<bool> PlaybackAudibleChanged;

	public event Action<double> PlaybackSpeedChanged;

	public IObservable<TimeSpan> PlayheadJumped => playheadJumped;

	public bool Mute
	{
		get
		{
			return playbackSource.Mute;
		}
		set
		{
			playbackSource.Mute = value;
		}
	}

	public virtual bool Loop { get; set; }

	public double PlaybackSpeed
	{
		get
		{
			return playbackSource.PlaybackSpeed;
		}
		protected set
		{
			// Audibility is read before the speed changes, so PlaybackAudibleChanged fires only
			// when the new speed actually flips it.
			bool playbackSourceAudible = PlaybackSourceAudible;
			// The comparison is done in float with Mathf.Approximately, so a change too small for
			// float precision raises no PlaybackSpeedChanged.
			bool flag = !Mathf.Approximately((float)value, (float)playbackSource.PlaybackSpeed);
			// Cached for SongStartTime; a speed of 0 gives positive infinity rather than an
			// exception.
			PlaybackSpeedInverse = 1.0 / value;
			playbackSource.PlaybackSpeed = value;
			if (this.PlaybackSpeedChanged != null && flag)
			{
				this.PlaybackSpeedChanged(playbackSource.PlaybackSpeed);
			}
			if (this.PlaybackAudibleChanged != null && PlaybackSourceAudible != playbackSourceAudible)
			{
				this.PlaybackAudibleChanged(PlaybackSourceAudible);
			}
		}
	}

	public float LeadTrackVolume
	{
		get
		{
			return leadTrackVolume;
		}
		set
		{
			leadTrackVolume = value;
			TimeStretchingFilePlaybackSource timeStretchingFilePlaybackSource = playbackSource as TimeStretchingFilePlaybackSource;
			if (timeStretchingFilePlaybackSource != null)
			{
				// Track index i matches the source's track order, because SetAudioSource sorts the
				// tracks before building both the file list and backingTracks.
				float volume = value * playbackSource.Volume;
				for (int i = 0; i < backingTracks.Count; i++)
				{
					if (backingTracks[i].Target.TrackType == BackingTrackType.LeadTrack || backingTracks[i].Target.TrackType == BackingTrackType.LeadTrackPhaseReversed)
					{
						timeStretchingFilePlaybackSource.SetTrackVolume(volume, i);
					}
				}
			}
		}
	}

	public double PlaybackSpeedInverse { get; private set; }

	public int TransposeSemitones
	{
		get
		{
			return transposeSemitonesBackingField;
		}
		set
		{
			transposeSemitonesBackingField = value;
			if (playbackSource is TimeStretchingFilePlaybackSource timeStretchingFilePlaybackSource)
			{
				timeStretchingFilePlaybackSource.PitchRatio = PitchUtility.RatioFromSemitones(value);
			}
		}
	}

	public virtual PlaybackState PlaybackState
	{
		get
		{
			// Returns Stopped when there is no source, for example after OnDestroy has disposed
			// and nulled a disposable one.
			if (!(playbackSource != null))
			{
				return PlaybackState.Stopped;
			}
			return playbackSource.PlaybackState;
		}
	}

	public virtual TimeSpan LoopStartTime
	{
		get
		{
			return loopStartTime;
		}
		set
		{
			loopStartTime = value;
		}
	}

	public virtual TimeSpan LoopEndTime
	{
		get
		{
			return loopEndTime;
		}
		set
		{
			loopEndTime = value;
		}
	}

	public TimeRange? EvaluationLoopRange
	{
		get
		{
			// Yields a range only when Loop is on and the end is strictly after the start; equal
			// or inverted bounds give null.
			if (Loop && LoopEndTime > LoopStartTime)
			{
				return TimeRange.FromStartAndEnd(LoopStartTime, LoopEndTime);
			}
			return null;
		}
	}

	/// <summary>
	/// Comes from the source itself and is independent of LoopStartTime and LoopEndTime.
	/// </summary>
	public TimeRange? PlaybackLoopRange
	{
		get
		{
			if (!(playbackSource != null))
			{
				return null;
			}
			return playbackSource.LoopRange;
		}
	}

	public bool IsInPositionPreview { get; set; }

	public TimeSpan SongLength => playbackSource.Duration;

	public bool PlaybackSourceAudible
	{
		get
		{
			// Any source that is not YouTube counts as audible.
			return !(playbackSource is YouTubePlaybackSource youTubePlaybackSource) || youTubePlaybackSource.CurrentlyAudible;
		}
	}

	public bool IsMixableMultiTrack
	{
		get
		{
			if (backingTracks != null)
			{
				return backingTracks.Count > 1;
			}
			return false;
		}
	}

	protected static void DisposeSourceIfApplicable(ref IPlaybackSource source)
	{
		// Only disposable sources are disposed and nulled; other sources are left in place.
		if (source is IDisposable disposable)
		{
			disposable.Dispose();
			source = null;
		}
	}

	protected virtual void Awake()
	{
		// The order matters: the speed setter caches PlaybackSpeedInverse, and LeadTrackVolume
		// runs while backingTracks is still null, which is harmless only because the fake source
		// skips the per-track loop.
		PlaybackSpeed = 1.0;
		LeadTrackVolume = 1f;
		volumeFader = new LinearFader(1f);
		// Awake does not call SetSourceWrapper, so no playhead-jump subscription exists until a
		// source is set.
		playbackPosFilter = new PlaybackPositionSmoother(playbackSource);
		backingTracks = new List<ReferenceCounted<BackingTrackData>>();
		Loop = false;
	}

	private void OnDestroy()
	{
		ClearAllAudioData();
		DisposeSourceIfApplicable(ref playbackSource);
	}

	public virtual void ClearAllAudioData()
	{
		if (backingTracks != null)
		{
			for (int i = 0; i < backingTracks.Count; i++)
			{
				ReferenceCounted<BackingTrackData> disposable = backingTracks[i];
				// Releases this player's reference, and Clear afterwards keeps a released entry
				// from being released again.
				Disposable.SafeDispose(ref disposable);
			}
			backingTracks.Clear();
		}
	}

	public bool HasAudioTrackLoaded()
	{
		return !(playbackSource is FakePlaybackSource);
	}

	public void SetAudioSource(ReferenceCounted<BackingTrackData> track, bool allowTimeStretching = true)
	{
		// Nothing is rebuilt when the same single track is already loaded.
		if (backingTracks.Count == 1 && backingTracks.Contains(track))
		{
			return;
		}
		SetAudioSource(new List<ReferenceCounted<BackingTrackData>> { track }, allowTimeStretching);
	}

	public void SetAudioSource(List<ReferenceCounted<BackingTrackData>> tracks, bool allowTimeStretching = true)
	{
		if (backingTracks.SequenceEqual(tracks))
		{
			return;
		}
		// Drops the old source and its playhead subscription before the new one is built. A source
		// built here from native files is this player's own, so it is disposed.
		IPlaybackSource oldSource = playbackSource;
		SetSourceWrapper(null);
		// The old source is disposed only when every previous track was a native file, the case
		// where SetAudioSource itself built the source.
		if (backingTracks.Count > 0 && backingTracks.All((ReferenceCounted<BackingTrackData> track) => track.Target is NativeFileBackingTrackData))
		{
			DisposeSourceIfApplicable(ref oldSource);
		}
		IPlaybackSource iPlaybackSource = null;
		// A null list entry or a null Target anywhere leaves the source null, so a
		// FakePlaybackSource is installed.
		if (tracks != null && tracks.Count > 0 && !tracks.Any((ReferenceCounted<BackingTrackData> track) => track == null || track.Target == null))
		{
			ReferenceCounted<BackingTrackData> referenceCounted = tracks[0];
			if (tracks.All((ReferenceCounted<BackingTrackData> track) => track.Target is NativeFileBackingTrackData))
			{
				List<NativeAudioFile> list = new List<NativeAudioFile>();
				// Sorts the caller's list in place by TrackType, so the source's track indices
				// line up with backingTracks for SetTrackVolume.
				tracks.Sort((ReferenceCounted<BackingTrackData> first, ReferenceCounted<BackingTrackData> second) => first.Target.TrackType.CompareTo(second.Target.TrackType));
				foreach (ReferenceCounted<BackingTrackData> item in tracks)
				{
					NativeFileBackingTrackData nativeFileTrack = (NativeFileBackingTrackData)item.Target;
					// The track's AudioFile is replaced with its clone, and that clone is what the
					// new source receives.
					nativeFileTrack.AudioFile = (NativeAudioFile)nativeFileTrack.AudioFile.Clone();
					list.Add(nativeFileTrack.AudioFile);
				}
				if (allowTimeStretching)
				{
					iPlaybackSource = new TimeStretchingFilePlaybackSource(list, true);
				}
				else
				{
					// Without time stretching, only the first file (after sorting) is played.
					IPlaybackSource iPlaybackSource2 = new NativeFilePlaybackSource(list[0]);
					iPlaybackSource = iPlaybackSource2;
				}
			}
			else if (tracks.Count == 1)
			{
				// An external or streaming track supplies its own source; any other type yields
				// null and falls back to the fake source.
				iPlaybackSource = TypeHelpers.Match(referenceCounted.Target, (ExternalSourceBackingTrackData externalTrack) => externalTrack.PlaybackSource, (StreamingBackingTrackData streamingTrack) => streamingTrack.PlaybackSource, (BackingTrackData otherTrack) => null);
			}
			else
			{
				// Mixed track types are only logged, and the player ends up on the fake source.
				Debug.LogError("Backingtracks had incompatible types");
			}
		}
		SetSourceWrapper(iPlaybackSource);
		// Old references are released only after the new source is installed; each new track gets
		// its own Reference, so the caller keeps its own count.
		DisposeBackingTracks();
		// Stops at the first null entry.
		for (int num = 0; num < tracks.Count && tracks[num] != null; num++)
		{
			backingTracks.Add(tracks[num].Reference());
		}
		// Leaves preview mode so Update resumes fading, position updates and state publishing.
		IsInPositionPreview = false;
	}

	private void DisposeBackingTracks()
	{
		if (backingTracks != null)
		{
			for (int i = 0; i < backingTracks.Count; i++)
			{
				ReferenceCounted<BackingTrackData> disposable = backingTracks[i];
				Disposable.SafeDispose(ref disposable);
			}
			backingTracks.Clear();
		}
	}

	protected virtual void SetSourceWrapper(IPlaybackSource source)
	{
		playbackSource = source ?? new FakePlaybackSource();
		playbackPosFilter = new PlaybackPositionSmoother(playbackSource);
		// Clearing disposes the old subscription, so jumps from the replaced source no longer
		// reach OnPlayheadJumped.
		playheadSubscriptions.Clear();
		playbackSource.PlayheadJumped.Subscribe(delegate(TimeSpan position)
		{
			OnPlayheadJumped(position);
		}).AddTo(playheadSubscriptions);
	}

	public virtual void Play(bool fadeIn = false)
	{
		if (fadeIn)
		{
			// Drops to silence at once, and Update applies the fader's rising value each frame
			// from then on.
			SetPlaybackSourceVolume(volumeFader.SetValue(0f, true));
			volumeFader.Start(1f, 1f);
		}
		else
		{
			SetPlaybackSourceVolume(volumeFader.SetValue(1f, true));
		}
		// Volume is applied before Play, so playback never starts at the previous level.
		playbackSource.Play();
	}

	private void SetPlaybackSourceVolume(float sourceVolume)
	{
		if (playbackSource is TimeStretchingFilePlaybackSource timeStretchingFilePlaybackSource)
		{
			for (int i = 0; i < backingTracks.Count; i++)
			{
				// Backing and full-mix tracks get the fade volume directly; lead and reversed lead
				// are balanced, e.g. LeadTrackVolume 0.25 and fade 0.8 give lead 0.2 and reversed
				// lead 0.6.
				if (backingTracks[i].Target.TrackType == BackingTrackType.BackingTrack || backingTracks[i].Target.TrackType == BackingTrackType.all)
				{
					timeStretchingFilePlaybackSource.SetTrackVolume(sourceVolume, i);
				}
				else if (backingTracks[i].Target.TrackType == BackingTrackType.LeadTrack)
				{
					float volume = LeadTrackVolume * sourceVolume;
					timeStretchingFilePlaybackSource.SetTrackVolume(volume, i);
				}
				else if (backingTracks[i].Target.TrackType == BackingTrackType.LeadTrackPhaseReversed)
				{
					float volume2 = (1f - LeadTrackVolume) * sourceVolume;
					timeStretchingFilePlaybackSource.SetTrackVolume(volume2, i);
				}
			}
		}
		else
		{
			// Sources other than the time-stretching one have a single overall volume.
			playbackSource.Volume = sourceVolume;
		}
	}

	public virtual void Pause(PauseReason reason = PauseReason.Base)
	{
		playbackSource.Pause();
	}

	protected virtual void OnPlayheadJumped(TimeSpan position)
	{
		// Resets the smoother so old samples don't skew the new estimate, sets the jump position
		// directly, then publishes the jump.
		playbackPosFilter.Reset();
		SetCurrentPlaybackPosition(position);
		UpdateCurrentPlaybackPosition();
		playheadJumped.OnNext(position);
	}

	public virtual void SeekPlaybackPosition(TimeSpan position, bool exact, bool fromTimeline = false)
	{
		// YouTube seeks that come from the timeline take their own route.
		if (fromTimeline && playbackSource is YouTubePlaybackSource youTubePlaybackSource)
		{
			youTubePlaybackSource.SeekFromTimeline(position, exact);
		}
		else
		{
			playbackSource.SeekTo(position, exact);
		}
	}

	public void SetPlaybackSpeed(float speed)
	{
		PlaybackSpeed = speed;
	}

	protected virtual void Update()
	{
		// While a position preview is active, fading, position updates and state publishing are
		// all suspended.
		if (!IsInPositionPreview)
		{
			UpdateVolumeFade();
			UpdateCurrentPlaybackPosition();
			// A change is published and remembered unless it goes from Finished to Playing; that
			// one is skipped, and previousPlaybackState stays Finished.
			if (PlaybackState != previousPlaybackState && (previousPlaybackState != PlaybackState.Finished || PlaybackState != PlaybackState.Playing))
			{
				previousPlaybackState = PlaybackState;
				playbackStates.OnNext(PlaybackState);
			}
		}
	}

	private void UpdateVolumeFade()
	{
		// Runs every frame, so per-track volumes are reapplied even when no fade is active.
		SetPlaybackSourceVolume(volumeFader.Update());
	}

	protected void UpdateCurrentPlaybackPosition()
	{
		if (playbackPosFilter != null)
		{
			// When the smoother has no estimate, the last position is kept, but SongStartTime is
			// still recomputed from it.
			TimeSpan? timeSpan = playbackPosFilter.CalculatePositionEstimate();
			if (timeSpan.HasValue)
			{
				SetCurrentPlaybackPosition(timeSpan.Value);
			}
			// Converts song time to real time by dividing by speed, e.g. position 10 s at speed
			// 0.5 means the song started 20 s ago.
			SongStartTime = DSPTime.Now - CurrentPlaybackPosition.ScaleBy(PlaybackSpeedInverse);
		}
	}

	private void SetCurrentPlaybackPosition(TimeSpan position)
	{
		CurrentPlaybackPosition = position;
		// Output latency is scaled into song time, e.g. 100 ms latency at speed 2 moves a 5 s
		// position back to 4.8 s.
		CurrentPlaybackPositionInAir = CurrentPlaybackPosition - playbackSource.ConstantOutputLatency.ScaleBy(PlaybackSpeed);
	}
}
