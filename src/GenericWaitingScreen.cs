/*
 * Shows a single loading page that stays open while any caller still holds a wait and closes once
 * the last wait is released. Each StartWaiting adds its lock object to a shared set and can add a
 * cancel callback. StopWaiting removes one lock, ForceStopWaiting clears all locks, and the back
 * button runs the callbacks only when cancelling was enabled. The static progress listeners can
 * report from any thread and forward updates to the current instance through UniRx's main-thread
 * dispatcher. ShowFor ties this lifecycle to an observable, opening the page before the source
 * starts and hiding it on the first value or on termination.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GenericWaitingScreen : AnimatedMenuPage<GenericWaitingScreen>
{
    public Text LoadingText;
    public Text ProgressText;
    public GameObject CancelButton;

    /// <summary>
    /// Both listeners are the same private type, exposed through its two IProgress interfaces.
    /// </summary>
    public static readonly IProgress<string> StringProgressListener = new GenericProgressListener();
    public static readonly IProgress<float> FloatProgressListener   = new GenericProgressListener();

    private bool                cancelEnabled;
    /// <summary>
    /// The page closes only when this set is empty. A lock started twice is stored once, so a
    /// single stop releases it.
    /// </summary>
    private HashSet<object>     locks          = new HashSet<object>();
    private List<Action>        cancelCallbacks = new  List<Action>();

    public static void StartWaiting(object lockObject = null, string text = "Loading...", bool cancelEnabled = false, Action cancelCallback = null)
    {
        CreateInstance(null);
        Instance.StartWaitingInstance(lockObject, text, cancelEnabled, cancelCallback);
    }
    
    /// <summary>
    /// Publish lets the hide hooks and the caller's handlers attach before the source runs. Nothing
    /// is produced until Connect, and the disposable it returns stops the shared source. Hide can
    /// run more than once, once on the first value and once on termination, and StopWaiting
    /// tolerates an already removed lock.
    /// </summary>
    public static IDisposable ShowFor<T>(IObservable<T> source, Action<T> onSuccess, Action<Exception> onError, string text = "Loading...", bool cancelEnabled = false, bool forceStopOnComplete = false)
    {
        Action hide = delegate
                      {
                          if (forceStopOnComplete)
                          {
                              ForceStopWaiting();
                          }
                          else
                          {
                              StopWaiting(source);
                          }
                      };
        
        IConnectableObservable<T> observable = source.Publish();
        var subscription = observable.DoOnTerminate(hide)
                                     .Do(_ => hide())
                                     .Subscribe(onSuccess, onError);
        
        // The page opens before Connect, so a source that emits at once still finds its lock
        // registered. When cancelling is enabled, the cancel callback disposes the handler
        // subscription.
        StartWaiting(source, text, cancelEnabled, cancelEnabled ? subscription.Dispose : (Action) null);
        
        return observable.Connect();
    }

    private void StartWaitingInstance(object lockObject, string text, bool cancelEnabled, Action cancelCallback)
    {
        if (lockObject != null && !locks.Contains(lockObject))
        {
            locks.Add(lockObject);
        }

        LoadingText.text           = text;
        ProgressText.text          = string.Empty;
        this.cancelEnabled         = cancelEnabled;
        CancelButton.SetActive(cancelEnabled);

        if (cancelCallback != null)
        {
            cancelCallbacks.Add(cancelCallback);
        }

        Open();
    }
    
    public static void StopWaiting(object lockObject = null)
    {
        if (Instance == null)
        {
            return;
        }
        
        Instance.StopWaitingInstance(lockObject);
    }

    private void StopWaitingInstance(object lockObject)
    {
        if (lockObject != null && locks.Contains(lockObject))
        {
            locks.Remove(lockObject);
        }

        // A null lock closes the page only when no locks are left. For example, after
        // StartWaiting(a), StartWaiting(b) and StopWaiting(a), the page stays open for b.
        if (locks.Count == 0)
        {
            Close();
        }
    }

    private void CancelProcessesAndCloseInstance()
    {
        foreach (var callback in cancelCallbacks)
        {
            callback();
        }
        
        // Callbacks are removed only here. Callbacks from waits that ended through StopWaiting
        // stay in the list and run on a later cancel.
        cancelCallbacks.Clear();
        locks.Clear();

        Close();
    }

    public static void ForceStopWaiting()
    {
        if (Instance == null)
        {
            return;
        }
        
        Instance.ForceStopWaitingInstance();
    }

    private void ForceStopWaitingInstance()
    {
        locks.Clear();

        Close();
    }

    public void SetProgress(float progress)
    {
        // The value is truncated, not rounded. For example, 0.456 becomes 45 and is shown as
        // "45%".
        ProgressText.text = ((int) (progress * 100f)) + "%";
    }

    public override void OnBackPressed()
    {
        if (!cancelEnabled)
        {
            return;
        }
        
        CancelProcessesAndCloseInstance();
    }

    private class GenericProgressListener : IProgress<string>, IProgress<float>
    {
        private static void OnChange(Action<GenericWaitingScreen> progressSetter)
        {
            // Reports can arrive on worker threads. The dispatcher moves the UI Text update onto
            // Unity's main thread.
            MainThreadDispatcher.Send(_ => { ScheduleOnChange(progressSetter); }, null);
        }
        private static void ScheduleOnChange(Action<GenericWaitingScreen> progressSetter)
        {
            // When no instance exists, the report is dropped.
            if (Instance != null && progressSetter != null)
            {
                progressSetter(Instance);
            }
        }

        void IProgress<string>.Report(string progress)
        {
            OnChange(screen => screen.ProgressText.text = progress);
        }

        void IProgress<float>.Report(float progress)
        {
            OnChange(screen => screen.SetProgress(progress));
        }
    }
}
