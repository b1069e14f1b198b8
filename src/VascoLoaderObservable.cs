using UniRx;

/// <summary>
/// The loader the tuner intro waits for before it passes the user's choice on (TunerIntroMenuPage).
/// GetLoader gives an observable that emits once when loading is done and then completes; online or
/// offline, nothing more has to be loaded before the tuner, so it is done at once.
/// </summary>
public static class VascoLoaderObservable
{
    public static IObservable<Unit> GetLoader(bool isOffline)
    {
        return Observable.ReturnUnit();
    }
}
