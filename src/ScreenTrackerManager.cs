/*
 * Reports the foremost open menu as the current screen each time a menu opens or closes, and again
 * when the app resumes. Reports go to the screen reporter and, once analytics is ready, out as a
 * "Screen Opened" event. Initialize must run through injection before these events arrive, since
 * tracking reads the menu manager.
 */
using System;
using System.Linq;
using AppseeUnity;
using UniRx;
using UnityEngine;
using Zenject;

public class ScreenTrackerManager : IDisposable
{
	// We use LastOrDefault because the assumption is the
	// last menu opened is the foreground one, which should
	// be the one we want to track
	// Although this is not always true
	private MenuManager menuManager;
	private IDisposable pauseSubscription;
	private string lastTrackedScreen;

	public ScreenTrackerManager()
	{
		pauseSubscription = Observable
		        .EveryApplicationPause()
		        .Subscribe(OnApplicationPause);
	}

	[Inject]
	public void Initialize(MenuManager menuManager)
	{
		this.menuManager = menuManager;
		menuManager.MenuOpened += OnMenuChanged;
		menuManager.MenuClosed += OnMenuChanged;
	}

	public void Dispose()
	{
		// Null when Initialize never ran.
		if (menuManager != null)
		{
			menuManager.MenuOpened -= OnMenuChanged;
			menuManager.MenuClosed -= OnMenuChanged;
        }

        Disposable.SafeDispose(ref pauseSubscription);
    }

	private void OnMenuChanged(MenuPage menuPage)
	{
		TrackCurrentScreen();
    }

	public void TrackCurrentScreen(bool force=false)
	{
        var screenName = menuManager.GetOpenMenuNames().LastOrDefault();
        if (screenName == null)
        {
            return;
        }

        // Skips a repeat of the last reported name unless forced, as on resume.
        if (!force && lastTrackedScreen == screenName)
        {
            return;
        }

        if (screenName.StartsWith("Generic"))
        {
	        return;
        }

        if (screenName == "MenuBar")
        {
	        return;
        }

        // No screen is reported while the syllabus loading page is visible.
        if (MenuPage<SyllabusLoadingMenuPage>.Visible.Value)
        {
	        return;
        }

        // Stored even when analytics is not ready, so this name is not sent as an event later
        // unless the screen changes or a forced call repeats it.
        lastTrackedScreen = screenName;

        AppseeScreenReporter.ReportScreen(screenName);

        if (Analytics.State == Analytics.AnalyticsState.Ready)
        {
	        var properties = new System.Collections.Generic.Dictionary<string, object>();
	        properties.Add("Screen Name", screenName);
        	Analytics.TrackEvent("Screen Opened", properties);
        }
    }

    private void OnApplicationPause(bool paused)
    {
        // On resume the current screen is reported again, even if unchanged.
        if (paused == false)
        {
            TrackCurrentScreen(force: true);
        }
    }
}
