/*
 * Shared behaviour for the input and clipping troubleshoot pages: Show creates the single
 * instance, records the open time and callback and opens the page, while the UI buttons set the
 * instrument type, open help pages or the audio setup, and track page moves. Every action reports
 * to the static TroubleshootMenu analytics helpers, tagged with menuType, which Start sets to
 * InputTroubleshoot for TroubleshootInputMenu and to Clipping for any other T. Closing reports the
 * last page, time spent and whether ProblemResolved was called, then runs the callback before
 * Close.
 */
using System;
using UnityEngine;

public class TroubleshootMenu<T> : AnimatedMenuPage<T> where T : TroubleshootMenu<T>
{
    public InputTroubleshootMenuType menuType;
    public TroubleshootInstrumentType instrumentType;

    private const string SupportPageLink = "https://support.example/";
    private const string SupportPageLinkInputOSX = "https://support.example/hc/en-us/articles/208069069-Change-input-level-Mac-";
    private const string SupportPageLinkInputWindows = "https://support.example/hc/en-us/articles/208076149";
    private const string SupportPageLinkInputLinux = "https://support.example/hc/en-us/articles/208076149";

    /// <summary>
    /// Stored by Show and invoked when the close button is pressed; null when Show got no callback.
    /// </summary>
    private Action closedCallback;
    /// <summary>
    /// Set by ProblemResolved and reported on close; nothing in this class clears it.
    /// </summary>
    private bool problemResolved;
    private float enterMenuTimeStamp;
    /// <summary>
    /// Last page the scroll view reported; UpdateCurrentPage compares against it to tell forward
    /// from backward moves.
    /// </summary>
    private int currentPage;

    private void Start()
    {
        if (typeof(T) == typeof(TroubleshootInputMenu))
        {
            menuType = InputTroubleshootMenuType.InputTroubleshoot;
        }
        else
        {
            menuType = InputTroubleshootMenuType.Clipping;
        }
    }

    public void SetAcoustic()
    {
        instrumentType = TroubleshootInstrumentType.Acoustic;
        AnalyticsInstrumentTypeSelected();
    }

    public void SetElectric()
    {
        instrumentType = TroubleshootInstrumentType.Electric;
        AnalyticsInstrumentTypeSelected();
    }

    public void SetMidi()
    {
        instrumentType = TroubleshootInstrumentType.MIDI;
        AnalyticsInstrumentTypeSelected();
    }

    private void AnalyticsInstrumentTypeSelected()
    {
        TroubleshootMenu.Analytics_TroubleshootInstrumentTypeSelected(ProfileManager.CurrentInstrument.ToString(), instrumentType.ToString(), menuType.ToString());
    }

    /// <summary>
    /// When only the passive UI feedback can indicate whether a problem is solved. This allows us to manually track 
    /// what happens after the user has clicked the button.
    /// e.g when checkmarks appear to give positive feedback on a successful response of an action.
    /// </summary>
    public void ProblemResolved()
    {
        // Measured from the stamp PopulateAndShow sets; before any Show the stamp is zero, so this
        // equals time since startup.
        float timeSpentInMenu = Time.realtimeSinceStartup - enterMenuTimeStamp;

        problemResolved = true;

        TroubleshootMenu.Analytics_ProblemResolved(timeSpentInMenu, menuType.ToString());
    }

    private void PopulateAndShow(Action callback)
    {
        TroubleshootMenu.Analytics_Troubleshoot_Opened(menuType.ToString());

        enterMenuTimeStamp = Time.realtimeSinceStartup;
        this.closedCallback = callback;

        Open();
    }

    protected override void Awake()
    {
        base.Awake();

        Open();
    }

    public static void Show(Action callback = null)
    {
        // CreateInstance runs first so Instance is set before PopulateAndShow is called on it.
        CreateInstance();
        Instance.PopulateAndShow(callback);
    }

    public void OnCloseButtonClicked()
    {
        float timeSpentInMenu = Time.realtimeSinceStartup - enterMenuTimeStamp;
        // Analytics go out before the callback and Close, so they report the state as the user
        // left it.
        TroubleshootMenu.Analytics_Troubleshoot_Closed(currentPage, timeSpentInMenu, problemResolved, menuType.ToString());

        if (closedCallback != null)
        {
            closedCallback();
        }

        Close();
    }

    public void ShowInputSupportPage()
    {
        // Only the three standalone desktop platforms are handled; elsewhere the button logs and
        // opens nothing.
        if (PlatformDefines.StandaloneOSX)
        {
            TroubleshootMenu.Analytics_SupportPageLinkOpened("OSX", menuType.ToString(), SupportPageLinkInputOSX);
            ApplicationManager.OpenURLInBrowser(SupportPageLinkInputOSX);
        }
        else if (PlatformDefines.StandaloneWin)
        {
            TroubleshootMenu.Analytics_SupportPageLinkOpened("Windows", menuType.ToString(), SupportPageLinkInputWindows);
            ApplicationManager.OpenURLInBrowser(SupportPageLinkInputWindows);
        }
        else if (PlatformDefines.StandaloneLinux)
        {
            TroubleshootMenu.Analytics_SupportPageLinkOpened("Linux", menuType.ToString(), SupportPageLinkInputLinux);
            ApplicationManager.OpenURLInBrowser(SupportPageLinkInputLinux);
        }
    }

    public void ShowAudioSetup()
    {
        TroubleshootMenu.Analytics_ShowAudioSetup(menuType.ToString());
        SimpleMenuPage<AudioSetupMenuPage>.Show();
    }

    public void ShowSupportPage()
    {
        TroubleshootMenu.Analytics_SupportPageLinkOpened(menuType.ToString(), SupportPageLink);
        ApplicationManager.OpenURLInBrowser(SupportPageLink);
    }

    public void UpdateCurrentPage(int value)
    {
        // Example: stored page 1 and value 2 logs a forward move tagged page 1, then stores 2;
        // equal values log nothing but still store.
        if (currentPage < value)
        {
            TroubleshootMenu.Analytics_TroubleshootTransitionForwards(currentPage, menuType.ToString());
        }
        else if (currentPage > value)
        {
            TroubleshootMenu.Analytics_TroubleshootTransitionBackwards(currentPage, menuType.ToString());
        }
        currentPage = value;
    }

    public int GetCurrentPage()
    {
        return currentPage;
    }

    public void OnNextPageClicked()
    {
        // Only logs the click with the current page; the page value itself changes through
        // UpdateCurrentPage.
        TroubleshootMenu.Analytics_NextPage(currentPage, menuType.ToString());
    }

    public void OnPreviousPageClicked()
    {
        TroubleshootMenu.Analytics_PreviousPage(currentPage, menuType.ToString());
    }
}
