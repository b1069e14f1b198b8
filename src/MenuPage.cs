/*
 * Base for all menu pages; it registers with MenuManager and finishes opening or closing. Open
 * adds the page to the manager and Close removes it. Each then finishes at once unless a subclass
 * marks it Animated, and it pushes the new visibility to the observer supplied by the constructor.
 * OpenFinished disables lower menus for stacked pages. CloseFinished either destroys the page or
 * keeps it with its canvas switched off.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public abstract class MenuPage : MonoBehaviour
{
    [Tooltip("Enable to set the sorting order manually")]
    public bool ManualSortingOrder;

    [Tooltip("Other menus should not be disabled when navigated to")]
    public bool Overlay;

    [Tooltip("Destroy the Game Object when menu is closed (reduces memory usage)")]
    public bool DestroyWhenClosed = true;

    [Tooltip("Pushes the menu to the menu stack when opened (allows back button support and automatic canvas sorting order)")]
    public bool PushToStack = true;

    [Tooltip("Closes when back button is pressed (override OnBackPressed if needed)")]
    public bool SupportsBackButton = true;

    readonly UniRx.IObserver<bool> visible;

    protected MenuPage(UniRx.IObserver<bool> visible)
    {
        this.visible = visible;
    }

    protected CanvasScaler CanvasScaler { get; private set; }
    public Canvas Canvas { get; private set; }
    /// <summary>
    /// Needs the Canvas found in Awake, so it cannot be used before Awake.
    /// </summary>
    public int SortingOrder { get { return Canvas.sortingOrder; } set { Canvas.sortingOrder = value; } }
    protected bool Animated { get; set; }

    protected virtual void Awake()
    {
        // Both lookups search the object and its children, so the canvas may sit on a child
        // object.
        Canvas = GetComponentInChildren<Canvas>();
        CanvasScaler = GetComponentInChildren<CanvasScaler>();
    }

    protected virtual void OnDestroy()
    {
        visible.OnNext(false);
    }

    protected virtual void Open()
    {
        SingletonBehaviour<MenuManager>.Instance.AddMenu(this);

        // Animated pages skip this and call OpenFinished when their fade ends.
        if (!Animated)
            OpenFinished();

        visible.OnNext(true);
    }

    protected virtual void Close()
    {
        SingletonBehaviour<MenuManager>.Instance.RemoveMenu(this);

        if (!Animated)
            CloseFinished();

        visible.OnNext(false);
    }

    public virtual void OnBackPressed()
    {
        if (SupportsBackButton)
            Close();
    }

    protected void OpenFinished()
    {
        if (PushToStack)
            SingletonBehaviour<MenuManager>.Instance.DisableLowerMenus(this);
    }

    protected void CloseFinished()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a late
        // fade callback on a destroyed page stops here.
        if (this == null)
        {
            return;
        }
        else if (DestroyWhenClosed && !SingletonBehaviour<MenuManager>.Instance.IsInStack(this))
        {
            Destroy(gameObject);
        }
        else
        {
            //disable canvas & canvas scaler so we can use them to calculate progress bar return position
            ToggleCanvas(false);
        }
    }

    /// <summary>
    /// Needs both components found in Awake.
    /// </summary>
    public void ToggleCanvas(bool state)
    {
        Canvas.enabled = state;
        CanvasScaler.enabled = state;
    }
}
