/*
 * Connects events to the input troubleshoot menu. Scroll-view page changes update the page counter
 * and are passed on to the menu. AudioSetup device, channel and driver changes each trigger the
 * matching analytics call on the menu. Handlers are attached in Awake and detached in OnDestroy.
 * These pairs must stay matched so that no handler stays attached once this object is gone.
 */
using System;
using UnityEngine;

public class TroubleshootInputMenuController : TroubleshootMenuController<TroubleshootInputMenuController> {
    void Awake()
    {
        snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
        AudioSetup.OnInputChannelChanged += HandleInputChannelChanged;
        AudioSetup.OnInputDeviceChanged += HandleInputDeviceChanged;
        AudioSetup.OnInputDriverChanged += HandleInputDriverChanged;
    }

    void OnDestroy()
    {
        snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
        AudioSetup.OnInputChannelChanged -= HandleInputChannelChanged;
        AudioSetup.OnInputDeviceChanged -= HandleInputDeviceChanged;
        AudioSetup.OnInputDriverChanged -= HandleInputDriverChanged;
    }
	
    private void HandleCurrentPageChanged(object sender, EventArgs e)
    {
        currentPage = snappingScrollView.CurrentPage;
        // The menu compares this value with its stored page to log a forward or backward move, so
        // every change has to reach it.
        troubleshootInput.UpdateCurrentPage(currentPage);
    }
	
	private void HandleInputDeviceChanged() {
		troubleshootInput.AnalyticsInputDeviceChanged();
	}
	
	private void HandleInputChannelChanged() {
		troubleshootInput.AnalyticsInputChannelChanged();
	}
	
	private void HandleInputDriverChanged() {
		troubleshootInput.AnalyticsInputDriverChanged();
	}
}
