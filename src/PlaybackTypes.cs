#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Drasaren.VectorToolsAPI;
using UniRx;
using UnityEngine;
using Privaren;
using Privaren.Utilities;

#endregion


#region Classes

/// <summary>
/// A playback source for playing back audio from multiple native file sources
/// in sync, adjusting for playback speed using time stretching.
/// </summary>
public class TimeStretchingFilePlaybackSource : IPlaybackSource
{
    /// <summary>
    /// A jump of more than 0.3 s between two pipeline steps while a loop is set is reported as a
    /// loop wrap.
    /// </summary>
    private const float LoopTravelThresholdInSeconds = 0.3f;
    /// <summary>
    /// The pipeline thread targets one step every 10 ms, and a seek can wake it early.
    /// </summary>
    private const double AudioPipelinePeriodInMs = 10.0;

    private readonly object _playbackLock = new object();

    // Thread management
    private readonly Thread _pipelineThread;
    private readonly AutoResetEvent _pipelineAutoresetEvent = new AutoResetEvent(false);
    private volatile bool _disposed;

    // Audio sources
    private readonly List<NativeAudioFile> _nativeFile;
    private readonly TimeStretchingOutputProducer _timeStretchingOutputProducer;

    // Volume arrays
    private AsyncMixdownBuffer _songAsyncMixdownBuffer;
    private AsyncMixdownBuffer _metronomeAsyncMixdownBuffer;
    private float[] _tempSongArray;
    private float[] _tempMetronomeArray;

    // Sample rate shared by all the source files
    private double _sampleRate;

    // Playback state management
    private LoopFrameRange? _loopFrameRange;
    private readonly List<IProcessor> _songProcessors = new List<IProcessor>();
    private readonly List<IProcessor> _metronomeProcessors = new List<IProcessor>();
    private readonly Subject<TimeSpan> _loopedSubject = new Subject<TimeSpan>();
    private readonly Subject<TimeSpan> _playheadJumpedSubject = new Subject<TimeSpan>();
    private volatile bool _paused = true;
    private bool _userStoppedAIZone;
    /// <summary>
    /// -1 means no position has been computed yet, before the first pipeline step.
    /// </summary>
    private int _playbackFrame = -1;

    // Position estimate more accurate than just querying the native source would give
    private SRSWStructWrapper<PlaybackPositionEstimate> _latestPositionEstimate;

    public TimeStretchingFilePlaybackSource(List<NativeAudioFile> nativeAudioFiles, bool disableResampling = false)
    {
        // Each track's scratch and mixdown buffers hold one second of audio, which is more than
        // any stretcher input request.
        int arraySize = Mathf.CeilToInt(AudioEngine.SampleRate); // 1s of audio samples
        _tempSongArray = new float[arraySize];
        _tempMetronomeArray = new float[arraySize];

        _songAsyncMixdownBuffer = new AsyncMixdownBuffer(arraySize);
        _metronomeAsyncMixdownBuffer = new AsyncMixdownBuffer(arraySize);

        // Each track gets its own writer on both mixdowns, so the track index selects the matching
        // processor pair.
        for (int i = 0; i < nativeAudioFiles.Count; i++)
        {
            IProcessor songProcessor = _songAsyncMixdownBuffer.GetWriter();
            _songProcessors.Add(songProcessor);
            IProcessor metronomeProcessor = _metronomeAsyncMixdownBuffer.GetWriter();
            _metronomeProcessors.Add(metronomeProcessor);
        }

        PlaybackSpeed = 1.0;
        PitchRatio = 1.0;

        _nativeFile = nativeAudioFiles;
        int trackCount = nativeAudioFiles.Count;

        VolumeArray = new float[trackCount];

        // It would be best if callers can guarantee that all the source files
        // are at the same sample rate in the first place, so throwing an exception here.
        // If we wanted to allow using different sample rates for different tracks,
        // we would need to take into account that in the seeking code for resampling.
        _sampleRate = nativeAudioFiles
            .Select(f => f.SampleRate)
            .Distinct()
            .Single();

        for (int i = 0; i < _nativeFile.Count; i++)
        {
            // Duration is the length of the longest track.
            Duration = _nativeFile[i].Duration.TotalSeconds > Duration.TotalSeconds
                ? _nativeFile[i].Duration
                : Duration;
        }

        // Every loop wrap is also forwarded as a playhead jump.
        Looped.Subscribe(_playheadJumpedSubject);

        _timeStretchingOutputProducer = new TimeStretchingOutputProducer(
            InputStretchPipeline, disableResampling);

        // We don't need to extrapolate the position because setupPosition
        // is actually the buffered one where we're currently writing in.
        // As such, the following code already contains intentionally a negative offset
        // to match where the player should actually be at (rather than where we're writing).
        TimeSpan setupPosition = TimeSpan.Zero - _timeStretchingOutputProducer.Latency;
        _latestPositionEstimate = new SRSWStructWrapper<PlaybackPositionEstimate>(
            new PlaybackPositionEstimate(setupPosition, DSPTime.Now));
        _pipelineThread = new Thread(WriteOutputThread);
        _pipelineThread.Start();
    }

    public void Dispose()
    {
        _disposed = true;

        _pipelineAutoresetEvent.Set();
        _pipelineThread.Join();

        _timeStretchingOutputProducer.Dispose();
    }

    public void SeekFrame(int nextFrame, bool doNotifyJumpedSubject)
    {
        lock (_playbackLock)
        {
            // If user is frame-stepping AI Zone, always allow seeking backwards but not past the loop end by stepping forward
            if (doNotifyJumpedSubject && _loopFrameRange != null && nextFrame >= _loopFrameRange.Value.EndFrame)
            {
                nextFrame = _loopFrameRange.Value.BeginFrame;
            }

            // A seek with notify off freezes the position estimate, so the pipeline thread stops
            // overwriting it.
            _userStoppedAIZone = !doNotifyJumpedSubject;

            // Correct for the latency compensation that's below
            int estimatedStretchLatencyInSamples =
                _timeStretchingOutputProducer.Latency.ToSamples(_sampleRate);
            // This is the audible frame, which is the read position minus the audio still buffered
            // in the stretcher.
            int outputFrame = nextFrame - estimatedStretchLatencyInSamples;

            TimeSpan newPosition = TimeExtensions.FromSamplesAndRate(outputFrame, _sampleRate);

            // Replace latest position estimate with the new seek target position
            // to prevent extrapolation backwards for frame by frame stepping.
            _latestPositionEstimate.Value = new PlaybackPositionEstimate(newPosition, DSPTime.Now);
            _playheadJumpedSubject.OnNext(newPosition);

            // Only actually touch the source audio if so directed.
            // This is not the case e.g. when frame stepping seeks away from loop range end.
            if (doNotifyJumpedSubject)
            {
                foreach (NativeAudioFile nativeFile in _nativeFile)
                {
                    nativeFile.SeekTo(nextFrame);
                }

                // Select the offset frame to duplicate when filling the stretcher
                // pipeline until latency has been recovered.
                _playbackFrame = outputFrame;

                _pipelineAutoresetEvent.Set(); // Wake up the pipeline thread
            }
        }
    }

    /// <summary>
    /// Fetches a batch of audio samples from the original tracks which
    /// will then be stretched by the pitch shifter.
    /// </summary>
    private int InputStretchPipeline(float[] leftBuffer, float[] rightBuffer, int count)
    {
        // All tracks are read before mixing, so every writer has contributed count frames before
        // the mixdown is read.
        for (int i = 0; i < _nativeFile.Count; i++)
        {
            PipelineAudioSourceAudioFile(_nativeFile[i], _songProcessors[i], _metronomeProcessors[i], count, i);
        }

        // Left receives the song mix and right the metronome mix. Only the song read count is
        // returned to the stretcher.
        int left = _songAsyncMixdownBuffer.Read(leftBuffer, 0, count);
        _metronomeAsyncMixdownBuffer.Read(rightBuffer, 0, count);
        return left;
    }

    private int PipelineAudioSourceAudioFile(NativeAudioFile nativeFile, IProcessor songProcessor, IProcessor metronomeProcessor, int count, int trackIndex)
    {
        // In case nativeFile doesn't produce at least count output samples for some reason
        int totalOutput = 0;
        while (totalOutput < count)
        {
            int samplesMaxAvailable = count - totalOutput;
            // Each read is clamped to end at the loop end, so a track at the end is sent back to
            // the loop begin before reading on.
            if (_loopFrameRange != null)
            {
                int loopEndFrame = _loopFrameRange.Value.EndFrame;
                if (nativeFile.PlaybackFrame >= loopEndFrame)
                {
                    nativeFile.SeekTo(_loopFrameRange.Value.BeginFrame);
                }

                samplesMaxAvailable = Math.Min(loopEndFrame - nativeFile.PlaybackFrame, samplesMaxAvailable);
            }

            int samplesRead = nativeFile.Read(_tempSongArray, totalOutput, _tempMetronomeArray, totalOutput, samplesMaxAvailable);
            if (samplesRead == 0)
            {
                break; // Stop trying if the stream reader didn't return more data.
            }
            totalOutput += samplesRead;
        }

        // Usually nativeFile is empty because it was at the end when we tried to read it,
        // so copy through the remainder of the buffer by padding with zeroes.
        int trailingZeroes = count - totalOutput;
        // Zero padding happens only at end of file. Any other short read passes fewer frames to
        // the processors.
        if (trailingZeroes > 0 && nativeFile.IsAtEnd)
        {
            Array.Clear(_tempSongArray, totalOutput, trailingZeroes);
            Array.Clear(_tempMetronomeArray, totalOutput, trailingZeroes);
            totalOutput += trailingZeroes;
        }

        // Apply the volume to the samples before they are sent to the processors.
        ApplyTrackVolume(_tempSongArray, totalOutput, trackIndex);
        ApplyTrackVolume(_tempMetronomeArray, totalOutput, trackIndex);

        // totalOutput tells all the available remaining samples after processes.
        songProcessor.Process(_tempSongArray, 0, totalOutput);
        metronomeProcessor.Process(_tempMetronomeArray, 0, totalOutput);
        return totalOutput;
    }

    private void ApplyTrackVolume(float[] channelSamples,
        int samples,
        int trackIndex)
    {
        // A track index equal to the array length is not caught here.
        if (VolumeArray == null || VolumeArray.Length < trackIndex)
        {
            return;
        }
        float volume = VolumeArray[trackIndex];
        // Mute zeroes every track but leaves the per-track volumes unchanged.
        float v = Mute ? 0.0f : volume * Volume;
        VectorAPI.MultiplyVectorByScalar(channelSamples.Slice(0, samples), v);
    }

    private void WriteOutputThread()
    {
        try
        {
            while (!_disposed)
            {
                DSPTime loopStartTime = DSPTime.Now;
                DSPTime sampled;

                lock (_playbackLock)
                {
                    var previousPlaybackFrame = _playbackFrame;

                    // The speed is inverted into a stretch factor. For example, speed 0.5 gives a
                    // factor of 2.0, so output lasts twice as long.
                    _timeStretchingOutputProducer.Process(1.0 / PlaybackSpeed, PitchRatio, _paused);

                    int estimatedStretchLatencyInFrames =
                        _timeStretchingOutputProducer.Latency.ToSamples(_sampleRate);

                    // We don't need to extrapolate the position because the following expression
                    // is actually the buffered one where we're currently writing in.
                    // As such, the code already contains intentionally a negative offset
                    // to match where the player should actually be at (rather than where we're writing).
                    int writeHead = _nativeFile[0].PlaybackFrame - estimatedStretchLatencyInFrames;

                    // It't a bit complicated about where the position is advancing
                    // w.r.t. where looping begins and ends in order
                    // to maintain a positive latency estimate but prevent overshooting the loop range.
                    if (_loopFrameRange != null &&
                        !_loopFrameRange.Value.Contains(writeHead) &&
                        _loopFrameRange.Value.Contains(_playbackFrame))
                    {
                        var safeRange = _loopFrameRange.Value;
                        int loopRangeInFrames = safeRange.EndFrame - safeRange.BeginFrame;
                        _playbackFrame = writeHead < safeRange.BeginFrame
                            ? safeRange.EndFrame - (safeRange.BeginFrame - writeHead) % loopRangeInFrames
                            : safeRange.BeginFrame + (writeHead - safeRange.EndFrame) % loopRangeInFrames;
                    }
                    else
                    {
                        _playbackFrame = writeHead;
                    }

                    sampled = DSPTime.Now;
                    TimeSpan position = TimeExtensions.FromSamplesAndRate(_playbackFrame, _sampleRate);

                    // When the user is frame stepping AI Zone we don't want to change the position estimate
                    if (!_userStoppedAIZone)
                    {
                        // Update while paused, or when the position has changed.
                        if (_paused || position != _latestPositionEstimate.ReadFromWriterThread().PlaybackPosition)
                        {
                            _latestPositionEstimate.Value =
                                new PlaybackPositionEstimate(position, sampled);
                        }
                    }

                    // Notify if the playhead jumped by more than 300ms while looping.
                    if (_loopFrameRange != null &&
                        Mathf.Abs(_playbackFrame - previousPlaybackFrame) >
                        LoopTravelThresholdInSeconds * _sampleRate)
                    {
                        _loopedSubject.OnNext(position);
                    }

                    if (_paused)
                    {
                        PlaybackState = PlaybackState.Paused;
                    }
                    else if (position >= Duration)
                    {
                        PlaybackState = PlaybackState.ReachedEnd;
                    }
                    else
                    {
                        PlaybackState = PlaybackState.Playing;
                    }
                }

                TimeSpan targetUpdatePeriod = TimeSpan.FromMilliseconds(AudioPipelinePeriodInMs);
                // Only the time spent inside the step is subtracted, so the period stays near 10
                // ms. A negative remainder is clamped to zero because WaitOne rejects negative
                // timeouts.
                TimeSpan remainingWait = targetUpdatePeriod - (sampled - loopStartTime);
                _pipelineAutoresetEvent.WaitOne(remainingWait > TimeSpan.Zero
                    ? remainingWait
                    : TimeSpan.Zero);
            }
        }
        catch (Exception e)
        {
            // Any exception ends the thread, and afterwards Dispose only waits for the join.
            Debug.LogError($"Error in Time stretcher thread: {e}");
        }
    }

    /// <summary>
    /// Defines the region to both read from and loop in.
    /// </summary>
    /// <param name="BeginFrame">The frame where looping starts.</param>
    /// <param name="EndFrame">The frame where looping ends.</param>
    private struct LoopFrameRange : IRange<int>
    {
        public int BeginFrame { get; private set; }
        public int EndFrame { get; private set; }
        int IRange<int>.Start { get { return BeginFrame; } }
        int IRange<int>.End { get { return EndFrame; } }

        public LoopFrameRange(int beginFrame, int endFrame)
        {
            BeginFrame = beginFrame;
            EndFrame = endFrame;
        }
    }

    #region IPlaybackSource implementation
    public TimeSpan Duration { get; private set; }

    public PlaybackState PlaybackState { get; private set; }

    public TimeRange? LoopRange
    {
        get
        {
            return _loopFrameRange.HasValue
                ? TimeRange.FromStartAndEnd(
                    TimeExtensions.FromSamplesAndRate(_loopFrameRange.Value.BeginFrame, _sampleRate),
                    TimeExtensions.FromSamplesAndRate(_loopFrameRange.Value.EndFrame, _sampleRate))
                : (TimeRange?)null;
        }
        set
        {
            lock (_playbackLock)
            {
                if (value != null)
                {
                    var timeRange = value.Value;

                    var frameRange = new LoopFrameRange(
                        timeRange.Start.ToSamples(_sampleRate),
                        timeRange.End.ToSamples(_sampleRate));

                    _loopFrameRange = frameRange;
                    // Setting a loop that does not contain the current playhead seeks to the loop
                    // begin with notify on.
                    if (!frameRange.Contains(_playbackFrame))
                    {
                        SeekFrame(frameRange.BeginFrame, doNotifyJumpedSubject: true);
                    }
                }
                else
                {
                    _loopFrameRange = null;
                }
            }
        }
    }

    /// <summary>
    /// Loop events are raised on the pipeline thread and delivered on the main thread.
    /// PlayheadJumped is not marshalled.
    /// </summary>
    public IObservable<TimeSpan> Looped => _loopedSubject.ObserveOnMainThread();

    public IObservable<TimeSpan> PlayheadJumped => _playheadJumpedSubject;

    public void Play()
    {
        _paused = false;
    }

    public void Pause()
    {
        _paused = true;
    }

    public void SeekTo(TimeSpan timeSpan, bool notify = true)
    {
        SeekFrame(timeSpan.ToSamples(_sampleRate), doNotifyJumpedSubject: notify);
    }

    public bool Mute { get; set; }
    public float Volume { get; set; } = 1.0f;
    public float[] VolumeArray { get; private set; }

    /// <summary>
    /// Playback speed ratio to have audible features at. Default: 1.0;
    /// The expected playback result duration will differ from TimeSpan.Duration,
    /// if PlaybackSpeed != 1.0.
    /// </summary>
    public double PlaybackSpeed { get; set; }

    /// <summary>
    /// Custom pitch ratio for ... whichever test required to have a specific offset from
    /// the default pitch to time stretching ratio (PlaybackSpeed).
    /// </summary>
    public double PitchRatio { get; set; }

    public void SetFilter(BiquadFilter filter)
    {
        lock (_playbackLock)
        {
            _timeStretchingOutputProducer.SetFilter(filter);
        }
    }

    public void SetTrackVolume(float value, int songTrackIndex)
    {
        // An out-of-range index is ignored, but a negative index still throws.
        if (VolumeArray.Length > songTrackIndex)
        {
            VolumeArray[songTrackIndex] = value;
        }
    }

    public PlaybackPositionEstimate? LatestPositionEstimate => _latestPositionEstimate.Value;
    public TimeSpan ConstantOutputLatency => LatencyManager.OutputLatency;
    #endregion
}

#endregion
