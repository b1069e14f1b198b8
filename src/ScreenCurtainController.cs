using UniRx;

/// <summary>
/// The curtain that covers the screen while one full-screen page replaces another. ClosePage
/// lowers it; the returned stream emits once it is down, so the next page can open behind it.
/// </summary>
public static class ScreenCurtainController
{
    public static bool IsClosed { get; private set; }

    /// <summary>
    /// With nothing drawn, the curtain is down at once; animated only matters for the fade the
    /// scene would play.
    /// </summary>
    public static IObservable<Unit> ClosePage(bool animated)
    {
        return Observable.Defer(() =>
        {
            IsClosed = true;
            return Observable.Return(Unit.Default);
        });
    }
}
