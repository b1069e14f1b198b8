/*
 * Singleton waiting overlay kept open by a set of lock objects. Each StartWaiting adds its object
 * and reopens the page. StopWaiting removes the object and closes the page only when no locks
 * remain. ForceStopWaiting clears every lock. ShowFor ties the overlay to an observable, and the
 * source itself is the lock. Progress reports arrive through IProgress<float>.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

public class GenericWaitingScreen : AnimatedMenuPage<GenericWaitingScreen>, IProgress<float>
{
    public Text LoadingText;
    public Text ProgressText;
    public Image LoadingBackground;
    public GameObject CancelButton;

    private bool cancelEnabled;
    /// <summary>
    /// A HashSet, so starting twice with the same object adds one lock, and a single StopWaiting
    /// releases it.
    /// </summary>
    private HashSet<object> locks = new HashSet<object>();
    /// <summary>
    /// Cancel callbacks pile up across StartWaiting calls and are cleared only by a back press.
    /// </summary>
    private List<Action> cancelCallbacks = new List<Action>();

    void IProgress<float>.Report(float value)
    {
        SetProgress(value);
    }

    public static void StartWaiting(object taskOrLockObject = null, string loadingText = "Loading...", bool showBlackBackground = true, bool showCancelButton = false, Action cancelCallback = null)
    {
        CreateInstance();
        Instance.StartWaitingInstance(taskOrLockObject, loadingText, showBlackBackground, showCancelButton, cancelCallback);
    }

    public static void ShowFor<T>(IObservable<T> source, Action<T> onSuccess, Action<Exception> onError, string loadingText = "Loading...", bool showBlackBackground = true, bool showCancelButton = false)
    {
        // Publish lets the subscription be set up before Connect starts the source.
        var publishedSource = source.Publish();
        var subscription = publishedSource.DoOnTerminate(() => StopWaiting(source)).Subscribe(onSuccess, onError);
        // Cancelling disposes the subscription and drops the lock, so a cancelled source never
        // calls StopWaiting or reports through onSuccess or onError.
        Action cancelCallback = showCancelButton ? (Action)(() => { subscription.Dispose(); Instance.locks.Remove(source); }) : null;
        // The lock must be registered before Connect. A source that ends synchronously triggers
        // StopWaiting(source), which needs the lock to exist; otherwise that stop would run first
        // and the overlay would stay open.
        StartWaiting(source, loadingText, showBlackBackground, showCancelButton, cancelCallback);
        publishedSource.Connect();
    }

    private void StartWaitingInstance(object taskOrLockObject, string loadingText, bool showBlackBackground, bool showCancelButton, Action cancelCallback)
    {
        if (taskOrLockObject != null && !locks.Contains(taskOrLockObject))
        {
            locks.Add(taskOrLockObject);
        }

        LoadingText.text = loadingText;
        ProgressText.text = string.Empty;
        cancelEnabled = showCancelButton;
        CancelButton.SetActive(showCancelButton);
        LoadingBackground.gameObject.SetActive(showBlackBackground);

        if (cancelCallback != null)
        {
            cancelCallbacks.Add(cancelCallback);
        }

        Open();
    }

    public static void StopWaiting(object taskOrLockObject = null)
    {
        if (Instance == null)
            return;

        Instance.StopWaitingInstance(taskOrLockObject);
    }

    private void StopWaitingInstance(object taskOrLockObject)
    {
        // A null or unknown object removes nothing but still closes the page if no locks are held.
        // With locks A and B, stopping A leaves the page open, and stopping B closes it.
        if (taskOrLockObject != null && locks.Contains(taskOrLockObject))
        {
            locks.Remove(taskOrLockObject);
        }

        if (locks.Count == 0)
        {
            Close();
        }
    }

    public static void ForceStopWaiting()
    {
        if (Instance == null)
            return;

        Instance.ForceStopWaitingInstance();
    }

    private void ForceStopWaitingInstance()
    {
        locks.Clear();
        Close();
    }

    public void SetProgress(float value)
    {
        // Truncates, so 0.999 shows "99%".
        ProgressText.text = ((int)(value * 100f)) + "%";
    }

    public override void OnBackPressed()
    {
        if (!cancelEnabled)
            return;

        // Runs every stored callback once, then closes the page. The page closes even when no
        // callback was registered.
        foreach (var cancelCallback in cancelCallbacks)
        {
            cancelCallback();
        }
        cancelCallbacks.Clear();

        Close();
    }
}
