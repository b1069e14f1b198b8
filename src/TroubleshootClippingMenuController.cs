/*
 * Forwards page changes from the snapping scroll view to the clipping menu, which logs forward or
 * backward transitions and stores the page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TroubleshootClippingMenuController : TroubleshootMenuController<TroubleshootClippingMenuController>
{
    private void Awake()
    {
        snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
    }

    private void OnDestroy()
    {
        // Unsubscribing mirrors Awake, so the scroll view holds no handler for a destroyed
        // component.
        snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
    }

    private void HandleCurrentPageChanged(object sender, EventArgs e)
    {
        currentPage = snappingScrollView.CurrentPage;
        troubleshootClipping.UpdateCurrentPage(currentPage);
    }
}
