/*
 * Bridges the scroll view and AudioSetup's device, channel and driver events to the input
 * troubleshoot menu: page changes go to UpdateCurrentPage for transition analytics, and each audio
 * change becomes one analytics call on the menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TroubleshootInputMenuController : TroubleshootMenuController<TroubleshootInputMenuController>
{
    private void Awake()
    {
        snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
        AudioSetup.OnInputChannelChanged += HandleInputChannelChanged;
        AudioSetup.OnInputDeviceChanged += HandleInputDeviceChanged;
        AudioSetup.OnInputDriverChanged += HandleInputDriverChanged;
    }

    /// <summary>
    /// AudioSetup's events are static, so without these removals they would keep calling into this
    /// component after it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
        AudioSetup.OnInputChannelChanged -= HandleInputChannelChanged;
        AudioSetup.OnInputDeviceChanged -= HandleInputDeviceChanged;
        AudioSetup.OnInputDriverChanged -= HandleInputDriverChanged;
    }

    private void HandleCurrentPageChanged(object sender, EventArgs e)
    {
        currentPage = snappingScrollView.CurrentPage;
        troubleshootInput.UpdateCurrentPage(currentPage);
    }

    private void HandleInputDeviceChanged()
    {
        troubleshootInput.AnalyticsInputDeviceChanged();
    }

    private void HandleInputChannelChanged()
    {
        troubleshootInput.AnalyticsInputChannelChanged();
    }

    private void HandleInputDriverChanged()
    {
        troubleshootInput.AnalyticsInputDriverChanged();
    }
}
