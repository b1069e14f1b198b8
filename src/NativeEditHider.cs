/*
 * Keeps a native edit box shown only while its menu page is the topmost page, its parent is
 * active, and, when overlays are up, no UI graphic sits over its position. Start caches the box
 * and a pointer event at the box's position and subscribes to the menu manager's open and close
 * events. Each event, and regaining app focus, leads to UpdateVisibility, which combines the
 * checks below; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Deactivates NativeEditBox when this gameObject or its parents gameObjects are disabled / deactivated
/// </summary>
[RequireComponent(typeof(NativeEditBox))]
public class NativeEditHider : MonoBehaviour {
    public MenuPage MenuPageToShowOn;

    private NativeEditBox nativeEditBox;
    private PointerEventData evtData;
    private List<RaycastResult> results;

    /// <summary>
    /// Forcefully sets the NativeEditBox visibility.
    /// Shoul only be used by other Native element hiders
    /// </summary>
    public void ForceVisibility(bool visible)
    {
        nativeEditBox.SetVisible(visible);
    }

    void Start()
    {
        nativeEditBox = GetComponent<NativeEditBox>();
        // The raycast point is set once from the RectTransform's world position, so later moves of
        // the box are not picked up by the cover check.
        evtData = new PointerEventData(EventSystem.current);
        results = new List<RaycastResult>();
        evtData.position = GetComponent<RectTransform>().position;

        // With no page set in the inspector, the nearest MenuPage up the hierarchy is used.
        if (MenuPageToShowOn == null)
        {
            MenuPageToShowOn = GetComponentInParent<MenuPage>();
        }

        SingletonBehaviour<MenuManager>.Instance.MenuOpened += PageOpened;
        SingletonBehaviour<MenuManager>.Instance.MenuClosed += PageClosed;

        UpdateVisibility();
    }

    private void OnDestroy()
    {
        // The manager may already be destroyed during teardown, so unsubscribing is skipped then.
        if (SingletonBehaviour<MenuManager>.Instance != null)
        {
            SingletonBehaviour<MenuManager>.Instance.MenuOpened -= PageOpened;
            SingletonBehaviour<MenuManager>.Instance.MenuClosed -= PageClosed;
        }
    }

    private void PageOpened(MenuPage page)
    {
        // The top-most page will handle changes itself, so only close it if the topmost page is NOT the page
        // we are trying to show on.
        if (page != MenuPageToShowOn)
        {
            UpdateVisibility();
        }
    }

    private void PageClosed(MenuPage page)
    {
        // When our own page closes, the box is hidden at once without running the full check.
        if (page == MenuPageToShowOn)
        {
            nativeEditBox.SetVisible(false);
        }
        else
        {
            UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        bool isTopPage = SingletonBehaviour<MenuManager>.Instance.TopmostPageTypeMatches(MenuPageToShowOn);

        // The raycast only runs when overlays are visible; otherwise page and parent state decide
        // alone.
        if (AreThereOverlays())
        {
            nativeEditBox.SetVisible(isTopPage && IsParentVisible() && !IsCoveredByGraphics());
        }
        else
        {
            nativeEditBox.SetVisible(isTopPage && IsParentVisible());
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            UpdateVisibility();
        }
    }

    private bool IsCoveredByGraphics()
    {
        results.Clear();
        EventSystem.current.RaycastAll(evtData, results);

        if (results.Count == 0) { return false; }
        // A hit on the edit box itself, or on any of its children, does not count as covering it.
        if (results[0].gameObject.GetComponentInParent<NativeEditBox>() == nativeEditBox) { return false; }

        return results[0].gameObject.GetComponentInParent<Graphic>() != null;
    }

    private bool AreThereOverlays()
    {
        // A visible DevMenu adds one overlay of its own, so it takes two or more overlays to
        // count.
        if (MenuPage<DevMenu>.Visible.HasValue && MenuPage<DevMenu>.Visible.Value)
        {
            return SingletonBehaviour<MenuManager>.Instance.VisibleOverlaysCount > 1;
        }
        else
        {
            return SingletonBehaviour<MenuManager>.Instance.VisibleOverlaysCount > 0;
        }
    }

    private bool IsParentVisible()
    {
        return nativeEditBox.transform.parent == null || nativeEditBox.transform.parent.gameObject.activeInHierarchy;
    }
}
