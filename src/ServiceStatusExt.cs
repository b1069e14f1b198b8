using System;

/// <summary>
/// Waits for the third-party service status behind the waiting screen and hands it on. When the
/// status cannot be had, an error popup says so and, once it is closed, the caller gets a status
/// with no YouTube content available.
/// </summary>
public static class ServiceStatusExt
{
    public static void WithData(ThirdPartyServiceStatus serviceStatus, Action<IYouTubeContentInfo> onData)
    {
        GenericWaitingScreen.ShowFor(serviceStatus.Data, onData, error =>
        {
            GenericErrorPopup.Show("Some features might not be available. Please try restarting the app later.",
                () => onData(new ThirdPartyServiceStatus.Status()));
        });
    }
}
