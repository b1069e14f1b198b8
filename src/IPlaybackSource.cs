/// <summary>
/// Contract for a playable source: duration and state, an optional loop range, observables for
/// loops and playhead jumps, play, pause and seek, mute, volume, speed and filter settings, and
/// latency and position estimates.
/// </summary>
public interface IPlaybackSource {
    System.TimeSpan Duration {
        get;
    }

    PlaybackState PlaybackState {
        get;
    }

    TimeRange? LoopRange {
        get;
        set;
    }

    UniRx.IObservable<System.TimeSpan> Looped {
        get;
    }

    UniRx.IObservable<System.TimeSpan> PlayheadJumped {
        get;
    }

    void Play();

    void Pause();

    void SeekTo(System.TimeSpan position, bool isJump);

    bool Mute {
        get;
        set;
    }

    float Volume {
        get;
        set;
    }

    double PlaybackSpeed {
        get;
        set;
    }

    void SetFilter(BiquadFilter filter);

    PlaybackPositionEstimate? LatestPositionEstimate {
        get;
    }

    System.TimeSpan ConstantOutputLatency {
        get;
    }
}
