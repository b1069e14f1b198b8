/*
 * Simulates camera-roll operations: each call returns one result after a one-second delay. Each
 * operation alternates between failure and success on successive calls, and the three operations
 * keep separate flags, so calling one does not change the outcome of another.
 */
using System;
using UniRx;

public class MockSystemFileManager:ICameraRoll
{

    /// <summary>
    /// All three flags start false, so the first call of each operation reports an error.
    /// </summary>
    private bool shareSuccess = false;
    private bool saveSuccess = false;
    private bool discardSuccess = false;

    public UniRx.IObservable<NativePluginSingleArgResult> LaunchShareModalForFile(string videoURL)
    {
        var resultObject = new NativePluginSingleArgResult
        {
            success = shareSuccess,
            error = shareSuccess ? null : "Error happened",
            activity = shareSuccess ? "com.mock.activity" : null
        };

        var observable = UniRx.Observable
            .Return(resultObject)
            .Delay(TimeSpan.FromSeconds(1));
        
        // The result object was built from the old flag value; the flip happens when the
        // observable is created, not when it is subscribed, so a call that is never subscribed
        // still advances the alternation.
        shareSuccess = !shareSuccess;
        return observable;
    }
    
    public UniRx.IObservable<NativePluginSingleArgResult> SaveFileToPhotoGallery( string videoURL )
    {
        var resultObject = new NativePluginSingleArgResult
        {
            success = saveSuccess,
            error = saveSuccess ? null : "Error happened"
        };

        var observable = UniRx.Observable
            .Return(resultObject)
            .Delay(TimeSpan.FromSeconds(1));
        
        saveSuccess = !saveSuccess;
        return observable;
    }

    public UniRx.IObservable<NativePluginSingleArgResult> DiscardFile(string videoURL)
    {
        var resultObject = new NativePluginSingleArgResult
        {
            success = discardSuccess,
            error = discardSuccess ? null : "Error happened"
        };

        var observable = UniRx.Observable
            .Return(resultObject)
            .Delay(TimeSpan.FromSeconds(1));
        
        discardSuccess = !discardSuccess;
        return observable;
    }
}
