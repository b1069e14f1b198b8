/*
 * Base for checks that start with Run, cancel with Stop, and report through success or fail
 * callbacks.
 */
using System;
using UnityEngine;

using BestHTTP;

public abstract class ConnectivityCheck {
	protected ConnectivityCheck(Action success, Action fail) {
		OnFail = fail;
		OnSuccess = success;
	}

	public abstract void Run();

	public abstract void Stop();

	protected Action OnFail { get; private set; }

	protected Action OnSuccess { get; private set; }
}
