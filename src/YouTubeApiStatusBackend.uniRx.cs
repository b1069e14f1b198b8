using System;

public static class YouTubeApiStatusBackendExt {
    /// <summary>
    /// Shows a loading screen until the backend's data arrives and passes it to onData. On error, a
    /// popup appears, and its callback hands onData the all-false default status instead.
    /// </summary>
    public static IDisposable WithData (this Backend backend, Action<ClientTransferable> onData) {
        var onGenericError = new Action<Exception> (e =>
        {
            GenericErrorPopup.Show ("Some features might not be available. Please try restarting the app later.",
                () => onData (YouTubeApiStatus.Default ()));
        });
        return GenericWaitingScreen.ShowFor (backend.Data, onData, onGenericError, "Loading...", true, false);
    }
}
