/*
 * Drives native iOS screen recording through functions linked into the app and mirrors native
 * status changes and failures into the base recorder. Native code calls back through static
 * methods that forward to the one instance stored in Awake, so a second instance throws and
 * callbacks before Awake are dropped. Off iOS every native call is skipped: CanRecord falls back
 * to the base value, VideoURL is null and the end popup is shown.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

public class ReplayKitGameplayRecorder : GameplayRecorderBase
{
    #region DllImports
    /// <summary>
    /// The "__Internal" library name resolves these entry points against native code linked into
    /// the app itself rather than a separate library.
    /// </summary>
    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderGetStatus")]
    static extern GameplayRecorderStatus IOSReplayKitGameplayRecorderGetStatus();

    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderGetFileURL")]
    static extern string IOSReplayKitGameplayRecorderGetFileURL();

    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderGetCanRecord")]
    static extern bool IOSReplayKitGameplayRecorderGetCanRecord();
    
    [DllImport("__Internal", EntryPoint = "IOSReplayKitGameplayRecorderGetSupportsRecordEndingPopup")]
    static extern bool IOSReplayKitGameplayRecorderGetSupportsRecordEndingPopup();

    /// <summary>
    /// The native side stores callbacks of these delegate types and calls them when recording
    /// status changes or recording fails.
    /// </summary>
    private delegate void StatusChangedCallback(GameplayRecorderStatus status);

    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderSetStatusChangedCallback")]
    static extern void IOSReplayKitGameplayRecorderSetStatusChangedCallback(StatusChangedCallback newStatusCallback);

    private delegate void FailedCallback(string description, string reason);
    
    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderSetFailedCallback")]
    static extern void IOSReplayKitGameplayRecorderSetFailedCallback(FailedCallback newFailedCallback);

    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderStartRecording")]
    static extern void IOSReplayKitGameplayRecorderStartRecording(bool recordUserInput);
    
    [DllImport("__Internal", EntryPoint="IOSReplayKitGameplayRecorderStopRecording")]
    static extern void IOSReplayKitGameplayRecorderStopRecording(bool saveToFile);

    [DllImport("__Internal", EntryPoint = "IOSReplayKitGameplayRecorderFinishRecordingSession")]
    static extern void IOSReplayKitGameplayRecorderFinishRecordingSession();
    #endregion

    /// <summary>
    /// Set once in Awake; the static callbacks use it to reach the live recorder.
    /// </summary>
    private static ReplayKitGameplayRecorder privateSharedInstance;

    #region Static callback functions
    // These are static functions because MonoPInvokeCallback does not support to have member functions attached as callback functions

    [MonoPInvokeCallback(typeof(StatusChangedCallback))]
    static void GameplayRecorderStatusChangedCallback(GameplayRecorderStatus status)
    {
        // A callback that arrives before Awake has stored an instance is dropped.
        if (privateSharedInstance == null)
            return;

        privateSharedInstance.Status.Value = status;
    }

    [MonoPInvokeCallback(typeof(FailedCallback))]
    static void GameplayRecorderFailedCallback(string description, string reason)
    {
        if (privateSharedInstance == null)
            return;
        
        // Subscribers to OnRecordingDidFail get only the description, while the session gets both
        // parts joined by "::", for example reason R and description D give "R::D"; without a
        // session that second step is skipped.
        privateSharedInstance.OnRecordingDidFail.OnNext(description);
        privateSharedInstance.Session?.RecordingDidFail($"{reason}::{description}");
    }
    #endregion

    #region GameplayRecorderBase implementation

    public override bool CanRecord
    {
        get
        {
            // On iOS both the base check and the native check must allow recording.
            if (PlatformDefines.IOS)
                return base.CanRecord && IOSReplayKitGameplayRecorderGetCanRecord();
            return base.CanRecord;
        }
    }

    public override bool ShouldDisplayEndRecordingPopup
    {
        get
        {
            // Off iOS the end-recording popup is always requested.
            if (PlatformDefines.IOS)
                return IOSReplayKitGameplayRecorderGetSupportsRecordEndingPopup();
            return true;
        }
    }

    public override string VideoURL
    {
        get
        {
            if (PlatformDefines.IOS)
                return IOSReplayKitGameplayRecorderGetFileURL();
            return null;
        }
    }

    public override void StartRecording(bool recordUserInput, GameplayRecordingSession gameplayController)
    {
        base.StartRecording(recordUserInput, gameplayController);

        if (PlatformDefines.IOS)
            IOSReplayKitGameplayRecorderStartRecording(recordUserInput);
    }

    public override void StopRecording(bool saveToFile)
    {
        // Stopping goes straight to the native recorder and does not call the base method; any
        // status change comes back through the status callback.
        if (PlatformDefines.IOS)
            IOSReplayKitGameplayRecorderStopRecording(saveToFile);
    }

    public override void FinishSession()
    {
        base.FinishSession();

        if (PlatformDefines.IOS)
            IOSReplayKitGameplayRecorderFinishRecordingSession();
    }


    #endregion

    #region MonoBehaviour overrides

    protected override void Awake()
    {
        base.Awake();

        // A second recorder throws here, before it replaces the stored instance or registers
        // callbacks.
        if (privateSharedInstance)
        {
            throw new Exception($"Only one instance of {nameof(ReplayKitGameplayRecorder)} should be created.");
        }

        // The instance is stored before the callbacks are registered, so any callback from then on
        // has a target.
        privateSharedInstance = this;

        if (PlatformDefines.IOS)
        {
            IOSReplayKitGameplayRecorderSetStatusChangedCallback(GameplayRecorderStatusChangedCallback);
            IOSReplayKitGameplayRecorderSetFailedCallback(GameplayRecorderFailedCallback);
        }
    }
    #endregion
}
