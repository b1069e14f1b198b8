/*
 * Forwards page changes from the snapping scroll view to the clipping menu. It subscribes in Awake
 * and unsubscribes in OnDestroy, so a destroyed controller leaves no handler attached.
 */
using System;
using UnityEngine;

public class TroubleshootClippingMenuController : TroubleshootMenuController<TroubleshootClippingMenuController> {
    void Awake()
    {
        snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
    }

    void OnDestroy()
    {
        snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
    }
	
    private void HandleCurrentPageChanged(object sender, EventArgs e)
    {
        currentPage = snappingScrollView.CurrentPage;
        troubleshootClipping.UpdateCurrentPage(currentPage);
    }
}
