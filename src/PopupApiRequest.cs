using System;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Shows or hides the no-connection popup when a request finishes. A success hides the popup. A
/// failure shows it only if more than seven seconds passed since StartTime and the player is not in
/// main gameplay: a failure after 3 seconds stays silent, one after 9 seconds shows it.
/// </summary>
public class PopupApiRequest : RequestBase
{
	private static readonly TimeSpan responseTimeLimit = TimeSpan.FromSeconds(7.0);
	private bool showNoConnectionPopup;

	public PopupApiRequest (Uri uri, HTTPMethods method, bool showNoConnectionPopup, OnRequestFinishedDelegate callback)
		: base (uri, method, callback)
	{
		this.showNoConnectionPopup = showNoConnectionPopup;
		RequestFinished += OnRequestFinished;
	}

	private void OnRequestFinished(bool success)
	{
		if(!showNoConnectionPopup) return;

		if(success)
		{
			NoInternetPopup.Hide();
		}
		else
		{
			// A null StartTime gives a null delta, which fails the comparison, so no popup
			// appears.
			var deltaTime = StartTime != null ? (TimeSpan?)(System.DateTime.Now - StartTime.GetValueOrDefault()) : null;
			if(deltaTime != null && deltaTime > responseTimeLimit)
			{
				var mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;
				if(mainGameplayController == null || !mainGameplayController.InMainGamePlay)
				{
					NoInternetPopup.Show(this);
				}
			}
		}
	}
}
