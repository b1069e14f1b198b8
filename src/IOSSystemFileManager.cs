/*
 * Exposes camera-roll operations as observables that each emit one JSON result matched to its own
 * call token. Each operation has a subject fed by a public finished handler; NativeCallObservable
 * subscribes to that subject, filters on the token and completes after the first match. Each
 * operation's action calls its finished handler directly with a success JSON that carries the
 * token, so the result arrives while the subscription is being made.
 */
using System;
using System.Globalization;
using UniRx;
using UnityEngine;

public class IOSSystemFileManager: MonoBehaviour, ICameraRoll 
{
    private readonly Subject<string> saveFileToPhotoGalleryFinished = new Subject<string>();
    private readonly Subject<string> discardFileFinished = new Subject<string>();
    private readonly Subject<string> launchShareModalFinished = new Subject<string>();

    public UniRx.IObservable<NativePluginSingleArgResult> SaveFileToPhotoGallery(string videoURL)
    {
        Action<string> saveToPhotoGalleryAction = callID =>
        {
            OnSaveToPhotoGalleryFinished($"{{\"success\": true, \"token\": \"{callID}\"}}");
        };
        return NativeCallObservable(saveToPhotoGalleryAction, saveFileToPhotoGalleryFinished);
    }

    public UniRx.IObservable<NativePluginSingleArgResult> DiscardFile(string videoURL)
    {
        Action<string> discardFileAction = callID =>
        {
            OnDiscardFileFinished($"{{\"success\": true, \"token\": \"{callID}\"}}");
        };
        return NativeCallObservable(discardFileAction, discardFileFinished);
    }

    public UniRx.IObservable<NativePluginSingleArgResult> LaunchShareModalForFile(string videoURL)
    {
        Action<string> launchShareModalAction = callID =>
        {
            OnLaunchShareModalFinished($"{{\"success\": true, \"token\": \"{callID}\"}}");
        };
        return NativeCallObservable(launchShareModalAction, launchShareModalFinished);
    }

    #region UnityEvents
    /// <summary>
    /// These handlers push raw JSON into the subjects; the JSON must parse as
    /// NativePluginSingleArgResult and carry a token to reach a waiting observer.
    /// </summary>
    public void OnSaveToPhotoGalleryFinished(string json)
    {
        saveFileToPhotoGalleryFinished.OnNext(json);
    }

    public void OnDiscardFileFinished(string json)
    {
        discardFileFinished.OnNext(json);
    }

    public void OnLaunchShareModalFinished(string json)
    {
        launchShareModalFinished.OnNext(json);
    }
    #endregion

    /// <summary>
    /// The token is made once per call of this method, so every subscription to the returned
    /// observable waits for the same token.
    /// </summary>
    private static UniRx.IObservable<NativePluginSingleArgResult> NativeCallObservable(Action<string> action, UniRx.IObservable<string> eventObservable)
    {
        var callID = DateTime.Now.ToString(CultureInfo.InvariantCulture);
        return UniRx.Observable.Create<NativePluginSingleArgResult>(observer =>
        {
        
            var iOSNativeResultDisposable =
                eventObservable.Select(JsonUtility.FromJson<NativePluginSingleArgResult>)
                    .Where(iOSResult => iOSResult.token == callID)
                    .Take(1)
                    .Subscribe(iOSResult =>
                    {
                        observer.OnNext(iOSResult);
                        observer.OnCompleted();
                    });
            // The action runs only after the subscription exists; the subjects do not replay, so a
            // result sent earlier would never reach the observer.
            action(callID);
               
            // Disposing the outer subscription drops the inner one, so a result that arrives later
            // is no longer forwarded.
            return Disposable.FromAction(() =>
            {
                iOSNativeResultDisposable.Dispose();
            });
        });
    }
}
