/*
 * Static analytics helpers for the troubleshoot menus, each mapping one menu action to a named
 * event on the Analytics service with an optional parameter dictionary. Opening starts a timed
 * event named Troubleshoot Menu and closing ends it under the same name with the page, time spent
 * and resolved flag. The helpers share no state; callers pass every value they report.
 */
using System.Collections.Generic;

public static class TroubleshootMenu
{
    public static void Analytics_Troubleshoot_Opened(string menuType)
    {
        Analytics.TrackEvent("Troubleshoot Menu Opened", null, false, true);
        // The timed event started here is ended in Analytics_Troubleshoot_Closed by the same name.
        Analytics.StartTimedEvent("Troubleshoot Menu", null);
    }

    public static void Analytics_TroubleshootInstrumentTypeSelected(string instrument, string instrumentType, string menuType)
    {
        Analytics.TrackEvent("Instrument Type Selected", new Dictionary<string, object>
        {
            { "Instrument", instrument },
            { "InstrumentType", instrumentType }
        }, true, true);
    }

    public static void Analytics_GuitarAdapterSupportPageLinkOpened(string menuType, string url)
    {
        // The URL goes as the link's parameter value, with no extra dictionary.
        var eventName = "Guitar Adapter Support URL";
        var parameterValue = url;
        Analytics.TrackLinkOpened(eventName, null, parameterValue);
    }

    /// <summary>
    /// Overload with an OS name, used for input level help links; the OS string goes into the
    /// OperatingSystem key.
    /// </summary>
    public static void Analytics_SupportPageLinkOpened(string OS, string menuType, string url)
    {
        Analytics.TrackLinkOpened("Input Level Support URL", new Dictionary<string, object>
        {
            { "OperatingSystem", OS }
        }, url);
    }

    /// <summary>
    /// Overload without an OS, used for the general help center link.
    /// </summary>
    public static void Analytics_SupportPageLinkOpened(string menuType, string url)
    {
        Analytics.TrackLinkOpened("Help Center Support URL", null, url);
    }

    /// <summary>
    /// Sends the same three values twice: as a one-off Menu Closed event and as the closing data of
    /// the Troubleshoot Menu timed event.
    /// </summary>
    public static void Analytics_Troubleshoot_Closed(int pageNumber, float timeSpent, bool problemResolved, string menuType)
    {
        Analytics.TrackEvent("Menu Closed", new Dictionary<string, object>
        {
            { "PageNumber", pageNumber },
            { "TimeSpent", timeSpent },
            { "ProblemResolved", problemResolved }
        }, false, true);
        Analytics.EndTimedEvent("Troubleshoot Menu", new Dictionary<string, object>
       {
            { "PageNumber", pageNumber},
            { "TimeSpent", timeSpent },
            { "ProblemResolved", problemResolved }
        });
    }

    public static void Analytics_MidiNoteReceived(string menuType)
    {
        Analytics.TrackEvent("Received MIDI notes", null, true, false);
    }

    public static void Analytics_ProblemResolved(float timeSpent, string menuType)
    {
        Analytics.TrackEvent("Problem resolved", new Dictionary<string, object>
        {
            { "TimeSpent", timeSpent }
        }, true, true);
    }

    public static void Analytics_ShowAudioSetup(string menuType)
    {
        // Starts a timed event named Audio Setup when the audio setup page is opened from a
        // troubleshoot menu.
        Analytics.StartTimedEvent("Audio Setup", null);
    }

    public static void Analytics_InputDeviceChanged(string menuType)
    {
        Analytics.TrackEvent("Input Device Changed", null, true, false);
    }

    public static void Analytics_InputDriverChanged(string menuType)
    {
        Analytics.TrackEvent("Input Driver Changed", null, true, false);
    }

    public static void Analytics_InputChannelChanged(string menuType)
    {
        Analytics.TrackEvent("Input Channel Changed", null, true, false);
    }

    public static void Analytics_NextPage(int pageNumber, string menuType)
    {
        Analytics.TrackUIEvent("Next Page", new Dictionary<string, object>
        {
            { "Page Number", pageNumber }
        }, true, false);
    }

    public static void Analytics_PreviousPage(int pageNumber, string menuType)
    {
        Analytics.TrackUIEvent("Previous Page", new Dictionary<string, object>
        {
            { "Page Number", pageNumber }
        }, true, false);
    }

    /// <summary>
    /// pageNumber is the page being left, as passed by UpdateCurrentPage before it stores the new
    /// page.
    /// </summary>
    public static void Analytics_TroubleshootTransitionForwards(int pageNumber, string menuType)
    {
        Analytics.TrackUIEvent("Troubleshoot Transition Forward", new Dictionary<string, object>
        {
            { "Page Number", pageNumber }
        }, true, false);
    }

    public static void Analytics_TroubleshootTransitionBackwards(int pageNumber, string menuType)
    {
        Analytics.TrackUIEvent("Transition Backward", new Dictionary<string, object>
        {
            { "Page Number", pageNumber }
        }, true, false);
    }
}
