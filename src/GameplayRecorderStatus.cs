/// <summary>
/// Where a gameplay recording is: idle, starting, recording, stopping, processing the video, or finished.
/// </summary>
public enum GameplayRecorderStatus
{
    Idle,
    Starting,
    Recording,
    Stopping,
    Processing,
    Finished,
}
