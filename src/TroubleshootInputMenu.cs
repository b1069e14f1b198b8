/*
 * Input troubleshoot page: adds a guitar adapter help link and three analytics hooks that the
 * input controller calls when the audio device, channel or driver changes, each tagged with this
 * menu's menuType.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroubleshootInputMenu : TroubleshootMenu<TroubleshootInputMenu>
{
    private const string SupportPageLinkInputGtrAdapter =
        "https://support.example/hc/en-us/articles/208792245-Connecting-a-guitar-adapter-to-your-device";

    public void ShowGtrAdapterSupportPage()
    {
        // The link open is logged before the browser is launched.
        TroubleshootMenu.Analytics_GuitarAdapterSupportPageLinkOpened(menuType.ToString(), SupportPageLinkInputGtrAdapter);
        ApplicationManager.OpenURLInBrowser(SupportPageLinkInputGtrAdapter);
    }

    public void AnalyticsInputDeviceChanged()
    {
        TroubleshootMenu.Analytics_InputDeviceChanged(menuType.ToString());
    }

    public void AnalyticsInputChannelChanged()
    {
        TroubleshootMenu.Analytics_InputChannelChanged(menuType.ToString());
    }

    public void AnalyticsInputDriverChanged()
    {
        TroubleshootMenu.Analytics_InputDriverChanged(menuType.ToString());
    }
}
