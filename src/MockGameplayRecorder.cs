/// <summary>
/// Simulates a gameplay recorder whose CanRecord follows PlatformDefines.Editor. Starting clears
/// the URL and moves Status from Starting to Recording within one call. Stopping with saveToFile
/// true drops straight to Idle; with false it steps through Stopping, Processing and Finished,
/// setting a fixed URL before Processing. FinishSession returns Status to Idle after the base
/// cleanup.
/// </summary>
public class MockGameplayRecorder : GameplayRecorderBase
{
    string videoURL = null;
    public override string VideoURL => videoURL;

    public override bool CanRecord => PlatformDefines.Editor;
    public override bool ShouldDisplayEndRecordingPopup => true;
    
    public override void StartRecording(bool recordUserInput, GameplayRecordingSession gameplayController)
    {
        base.StartRecording(recordUserInput, gameplayController);
        videoURL = null;
        Status.Value = GameplayRecorderStatus.Starting;
        Status.Value = GameplayRecorderStatus.Recording;
    }
    
    public override void StopRecording(bool saveToFile)
    {
        if (saveToFile)
            Status.Value = GameplayRecorderStatus.Idle;
        else
        {
            Status.Value = GameplayRecorderStatus.Stopping;
            videoURL = "MOCK URL";
            Status.Value = GameplayRecorderStatus.Processing;
            Status.Value = GameplayRecorderStatus.Finished;
        }
    }

    public override void FinishSession()
    {
        base.FinishSession();
        Status.Value = GameplayRecorderStatus.Idle;
    }
}
