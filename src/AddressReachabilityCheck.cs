using System;
using UnityEngine;
using BestHTTP;
using Zenject;

using SuccessCallback = System.Action;
using RetryCallback = System.Action<bool>;
using FailCallback = System.Action;

/// <summary>
/// Sends one GET at a time with a 10-second connect and overall timeout, waiting 0.5 seconds
/// between attempts.
/// </summary>
public class AddressReachabilityCheck : ConnectivityCheck {
	private const int TimeoutSeconds = 10;
	private const float RetryDelay = 0.5f;

	public const int RetryTimes = 3;

	private readonly string[] urls;
	private readonly bool useHTTPAuth;

	private BestHTTP.HTTPRequest request;
	private Coroutine retryRun;

	private int retryCount = 0;
	private int urlIndex = 0;

	public AddressReachabilityCheck(string[] urls, SuccessCallback success, FailCallback fail, RetryCallback retry, bool useHTTPAuth) : base(success, fail) {
		this.urls = urls;
		OnReRun = retry;
		this.useHTTPAuth = useHTTPAuth;
	}

	protected RetryCallback OnReRun { get; private set; }

	public override void Run() {
		// A Run while a request is in flight is ignored.
		if (request != null) return;

		request = new HTTPRequest(new Uri(urls[urlIndex]), HTTPMethods.Get, false, OnRequestFinished);
		request.ConnectTimeout = TimeSpan.FromSeconds(TimeoutSeconds);
		request.Timeout = TimeSpan.FromSeconds(TimeoutSeconds);

		request.Send();
	}

	/// <summary>
	/// Resets the counters so the next Run starts at the first address with a fresh retry budget,
	/// and cancels an attempt waiting to be sent.
	/// </summary>
	public override void Stop() {
		if (request != null) request.Abort();
		request = null;
		if (retryRun != null) SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(retryRun);

		retryCount = 0;
		urlIndex = 0;
	}

	private void OnRequestFinished(HTTPRequest finishedRequest, HTTPResponse response) {
		// A request Stop aborted ends with the check: it is not counted and nothing is retried.
		if (finishedRequest.State == HTTPRequestStates.Aborted) return;

		request = null;

		// Only a 200 on a finished request counts; any other status, a timeout or a missing
		// response is a failure.
		bool isSuccess = response != null && response.IsSuccess && response.StatusCode == 200 && finishedRequest.State == HTTPRequestStates.Finished;

		if (useHTTPAuth) {
			CheckEveryAddress(isSuccess);
		} else {
			CheckAnyAddress(isSuccess);
		}
	}

	// Used for addresses that have HTTP auth such as YS server, in here we check all the addresses instead of stopping when first fails
	private void CheckEveryAddress(bool isSuccess) {
		// We'll try to reach urls[urlIndex] as many times as RetryTimes allows, otherwise we raise the index to the next host
		if (isSuccess) {
			// Each address gets its own budget, and a success moves on with the count reset.
			urlIndex++;
			retryCount = 0;

			// we've done every single test correctly, check has passed
			if (urlIndex == urls.Length) {
				if (OnSuccess != null) {
					OnSuccess();
				}

				return;
			}
		} else {
			retryCount++;

			// RetryTimes consecutive failures on one address fail the whole check, even if earlier
			// addresses passed.
			if (retryCount == RetryTimes) {
				if (OnFail != null) {
					OnFail();
				}

				return;
			}
		}

		// Passes the last request's success, which the page uses to tell a step forward from a
		// retry.
		if (OnReRun != null) {
			OnReRun(isSuccess);
		}

		// The next attempt is scheduled after RetryDelay rather than sent at once.
		retryRun = CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, RetryDelay, () => Run());
	}

	// This is used for internet check so we just go checking a bunch of addresses
	private void CheckAnyAddress(bool isSuccess) {
		if (isSuccess) {
			if (OnSuccess != null) {
				OnSuccess();
			}

			return;
		}

		retryCount++;

		// Failures count across all addresses. With 4 URLs and RetryTimes 3, the check fails after
		// 12 failed requests, which is three full rounds.
		if (retryCount == RetryTimes * urls.Length) {
			if (OnFail != null) {
				OnFail();
			}

			return;
		}

		// Rotates to the next address. Wrapping to 0 marks a full round, reported as
		// OnReRun(false).
		urlIndex = (urlIndex + 1) % urls.Length;

		if (urlIndex == 0 && OnReRun != null) {
			OnReRun(false);
		}

		retryRun = CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, RetryDelay, () => Run());
	}
}
