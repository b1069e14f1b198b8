/*
 * Wraps an HTTP request so that a failed attempt is resent with a doubling delay until
 * ConnectTimeout has passed since the first send. Send stamps StartTime only when none is set.
 * CallCallback raises RequestFinished after every attempt, then either hands off to the base
 * callback or starts a RetryAfter coroutine on the shared CoroutineRunner. RetryNow cancels a
 * pending wait and resends at once.
 */
using BestHTTP;
using System;
using System.Collections;
using UnityEngine;

public class TimedHTTPRequest : HTTPRequest
{
    private Coroutine retryCoroutine;

    private int retryDelay = 5;

    public DateTime? StartTime
    {
        get;
        private set;
    }

    public int RetryCountdown
    {
        get;
        private set;
    }

    public event Action<bool> RequestFinished;

    public TimedHTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) : base(uri, method, callback)
    {
    }

    public override HTTPRequest Send()
    {
        if (!StartTime.HasValue)
        {
            StartTime = DateTime.Now;
            retryDelay = 5;
        }
        return base.Send();
    }

    protected override void CallCallback()
    {
        bool succeededOrAborted = HttpExtensions.IsFinishedSuccessfully(this) || base.State == HTTPRequestStates.Aborted;
        Action<bool> requestFinished = RequestFinished;
        if (requestFinished != null)
        {
            requestFinished(succeededOrAborted);
        }
        DateTime? startTime = StartTime;
        TimeSpan value = base.ConnectTimeout;
        // The base callback runs only after success, abort, or the window measured from StartTime
        // has passed; until then it is held back while retries continue.
        if (succeededOrAborted || startTime.GetValueOrDefault() + value < DateTime.Now)
        {
            base.CallCallback();
            return;
        }
        retryCoroutine = SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(RetryAfter(retryDelay));
        // Consecutive failures wait 5, 10, 20 seconds and so on.
        retryDelay *= 2;
    }

    public void RetryNow()
    {
        if (retryCoroutine != null)
        {
            SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(retryCoroutine);
            retryCoroutine = null;
            // Clearing StartTime makes Send restart the timeout window and reset the delay to 5.
            StartTime = null;
            // RetryCountdown stays -1 until another RetryAfter sets it.
            RetryCountdown = -1;
            Send();
        }
    }

    private IEnumerator RetryAfter(int seconds)
    {
        while (seconds > 0)
        {
            // With seconds = 5 this sets 5, 4, 3, 2, 1 a second apart, then 0 just before
            // resending.
            RetryCountdown = seconds--;
            yield return new WaitForSeconds(1f);
        }
        RetryCountdown = 0;
        Send();
    }
}
