using System;
using UniRx;

/// <summary>
/// The main gameplay controller's song events as streams, for the components that are injected
/// with them (mixer, voice lyrics). Each subscription adds a handler to the controller's static
/// event and removes it when disposed.
/// </summary>
public class MainGameplayEvents
{
    public IObservable<Unit> SongEnded
    {
        get { return FromSongEvent(h => MainGameplayController.OnSongEnded += h, h => MainGameplayController.OnSongEnded -= h); }
    }

    public IObservable<Unit> SongStopped
    {
        get { return FromSongEvent(h => MainGameplayController.OnSongStopped += h, h => MainGameplayController.OnSongStopped -= h); }
    }

    public IObservable<Unit> SongRestarted
    {
        get { return FromSongEvent(h => MainGameplayController.OnSongRestarted += h, h => MainGameplayController.OnSongRestarted -= h); }
    }

    /// <summary>
    /// The controller's play status changes (playing, paused, reached the end, …) as a stream.
    /// </summary>
    public static IObservable<PlaybackState> PlayStatusChanged
    {
        get
        {
            return Observable.Create<PlaybackState>(observer =>
            {
                MainGameplayController.EventHandler<PlaybackState> handler = state => observer.OnNext(state);
                MainGameplayController.OnPlayStatusChanged += handler;
                return UniRx.Disposable.Create(() => MainGameplayController.OnPlayStatusChanged -= handler);
            });
        }
    }

    private static IObservable<Unit> FromSongEvent(Action<MainGameplayController.EventHandler> addHandler, Action<MainGameplayController.EventHandler> removeHandler)
    {
        return Observable.Create<Unit>(observer =>
        {
            MainGameplayController.EventHandler handler = () => observer.OnNext(Unit.Default);
            addHandler(handler);
            return UniRx.Disposable.Create(() => removeHandler(handler));
        });
    }
}
