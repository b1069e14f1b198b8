/*
 * Base for tuner menu pages. Each Show variant pauses video during main gameplay and closes the
 * screen curtain. When the curtain emits, it sends analytics, creates and opens the instance, and
 * then stores the caller's callback. Show subscribes on its own, while ShowAndObserve returns the
 * sequence so the caller can run more steps after opening. Back handling forwards to a visible
 * popup, then either closes the tuner through the gameplay controller or closes this page and runs
 * the stored callback.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;

public class TunerMenuPage<T> : AnimatedMenuPage<T> where T : TunerMenuPage<T> 
{
	public Canvas tunerCanvas;
	public Canvas controlsCanvas;

	public GameObject[] disableInTutorial;

	public Action onBackPressedCallback;

	public static void Show(TunerUIType type, Action onOpening = null)
	{
		Show(type.ToString(), onOpening);
	}

	public static void Show(string source = null, Action onOpening = null)
	{
		if (MainGameplayController.Instance != null 
		    && MainGameplayController.Instance.InMainGamePlay)
		{
			MainGameplayController.Instance.ShowVideoIfPresent(false);
		}
		// Errors from ClosePage go to an empty handler, so a failure simply leaves the page
		// closed.
		ScreenCurtainController.ClosePage(true)
			.Subscribe(_ =>
			{
				ShowInstance(source, onOpening);
			}, _ =>
			{

			});
	}

	/// <summary>
	/// Nothing opens until the result is subscribed; the opening runs as a side effect of each
	/// emission, before later operators see it.
	/// </summary>
	public static IObservable<Unit> ShowAndObserve(TunerUIType type, Action onOpening = null)
	{
		if (MainGameplayController.Instance != null 
		    && MainGameplayController.Instance.InMainGamePlay)
		{
			MainGameplayController.Instance.ShowVideoIfPresent(false);
		}
        return  ScreenCurtainController.ClosePage(true)
			.Do(_ =>
			{
				ShowInstance(type.ToString(), onOpening);
			}, _ =>
			{
				
			});
	}

	protected static void HideInstance()
	{
		// Does nothing when no instance exists, and also leaves the video state unchanged.
		if (Instance == null)
		{
            return;
		}

		if (MainGameplayController.Instance != null 
		    && MainGameplayController.Instance.InMainGamePlay)
		{
			MainGameplayController.Instance.ShowVideoIfPresent(true);
		}

		Instance.Close();
	}

	/// <summary>
	/// Show passes its onOpening argument here; it is only stored, after Open, and run later by
	/// OnBackPressed.
	/// </summary>
	protected static void ShowInstance(string source, Action onBackPressedCallback)
	{
		SendAnalytics(source);

		CreateInstance();

		Instance.Open();
        
		Instance.onBackPressedCallback = onBackPressedCallback;
	}

	void Start()
	{
		// Keeps the controls canvas drawn just above the tuner canvas.
		controlsCanvas.sortingOrder = tunerCanvas.sortingOrder + 1;
	}

	protected override void Open()
	{
		SimpleMenuPage<AudioSetupMenuPage>.Hide();

		base.Open();
	}

	/// <summary>
	/// Stretches the rect over the parent's right two thirds, from 33% of the width to its full
	/// size, with zero offsets.
	/// </summary>
	protected static void SetAnchors(RectTransform rectTransform)
	{
		rectTransform.anchorMin = new Vector2(0.33f, 0.0f);
		rectTransform.anchorMax = Vector2.one;
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
	}

	protected static void SendAnalytics(string source)
	{
		AnalyticsTracker.TrackEvent("Tuner Opened", new Dictionary<string, object>
		{
			{"Tuner Opened Source", source}
		}, false, true);
	    
	    AnalyticsTracker.TrackEvent("Tuner", new Dictionary<string, object>
	    {
	        {"Source", source}
	    });

	}

    public override void OnBackPressed()
	{
	    // The popup gets the back press first, but execution continues, so the tuner also handles
	    // it.
	    if (MenuPage<GenericChoicePopup>.Visible.Value)
	    {
	        MenuPage<GenericChoicePopup>.Instance.OnBackPressed();
	    }

		if (MainGameplayController.Instance != null && MainGameplayController.Instance.InTuner)
		{
			MainGameplayController.Instance.CloseTuner();
		}
		else
		{
            base.OnBackPressed();

			if (onBackPressedCallback != null)
				onBackPressedCallback();
		}
	}

	public void OpenAudioSetup()
	{
		SimpleMenuPage<AudioSetupMenuPage>.Show();
	}

}
