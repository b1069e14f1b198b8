using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// Work item representing a bar on the score. There would be one item for each bar of music which shouldn't
/// include empty bars at the end. It's represented differently in 3rd vs 1st person.
/// </summary>
public class BarEditItem : MonoBehaviour
{
    [SerializeField]
    private Image barFillImage;

    /// <summary>
    /// Callback invoked when this bar item is clicked
    /// </summary>
    private BarEditController.ItemClickCallback onClickCallback;

    /// <summary>
    /// Holds a popup object for work for adding a bar
    /// </summary>
    private BarEditPopup addBarPopup;
    
    /// <summary>
    /// Holds a popup object for work for removing a bar
    /// </summary>
    private BarEditPopup removeBarPopup;

    /// <summary>
    /// The time period within which a user can release a bar for the app to considers it as a single click event
    /// </summary>
    private float longClickTime = 0.2f;

    /// <summary>
    /// Set on press and cleared on release or once a long click fires, so a single press yields at
    /// most one short or long click.
    /// </summary>
    private bool isPossibleLongClick;

    /// <summary>
    /// The running long click detection for the current press, if any
    /// </summary>
    private Coroutine longClickCoroutine;

    /// <summary>
    /// Set to true when a user presses on a bar for long enough and drags it to either edit it or move it. In which case, 
    /// it should not cause a short/long click
    /// </summary>
    private bool isDragging;

    /// <summary>
    /// The tick at which the bar starts
    /// </summary>
    public int OnsetTick { get; set; }
    
    public int DurationTicks { get; set; }

    /// <summary>
    /// Indicates if the particular bar item is selected on the score editor
    /// </summary>
    public bool Selected { get; set; }

    private void Awake()
    {
        AddEventTriggers();
    }

    /// <summary>
    /// Sets the callback to invoke when the work item is clicked
    /// </summary>
    /// <param name="clickCallback">
    /// Function to invoke when item is clicked
    /// </param>
    public void SetOnClickCallback(BarEditController.ItemClickCallback clickCallback)
    {
        onClickCallback = clickCallback;
    }

    public void SetColor(Color color, bool shouldTweenScale, float scaleTweenTime = 0)
    {
        // Without a fill image, neither the color nor the scale tween is applied.
        if(barFillImage == null)
        {
            return;
        }
        barFillImage.color = color;

        if (shouldTweenScale)
        {
            // The bar shrinks to zero, then grows back to full size over scaleTweenTime.
            transform.SetScale(0f);
            transform.DOScale(1f, scaleTweenTime);
        }
    }

    public void SetAddBarPopup(BarEditPopup popup)
    {
        addBarPopup = popup;
    }

    public void SetRemoveBarPopup(BarEditPopup popup)
    {
        removeBarPopup = popup;
    }

    /// <summary>
    /// Closes all popup objects which could be open
    /// </summary>
    public void ClosePopups()
    {
        if (addBarPopup != null)
        {
            addBarPopup.Close();
            // Cleared so that a later ClosePopups does not close the same popup twice.
            addBarPopup = null;
        }

        if (removeBarPopup != null)
        {
            removeBarPopup.Close();
            removeBarPopup = null;
        }
    }

    /// <summary>
    /// Sets the size of the item
    /// </summary>
    /// <param name="barItemSize">
    /// New size in x which represents width and y which represents height
    /// </param>
    public void SetItemSize(Vector2 barItemSize)
    {
        // This resizes the fill image, not the item's own RectTransform.
        barFillImage.GetComponent<RectTransform>().SetWidth(barItemSize.x);
        barFillImage.GetComponent<RectTransform>().SetHeight(barItemSize.y);
    }

    /// <summary>
    /// Called on pointer down event: Starts the long click detection
    /// </summary>
    public void HandleOnPointerDown()
    {
        isPossibleLongClick = true;
        if (longClickCoroutine != null)
        {
            StopCoroutine(longClickCoroutine);
        }
        longClickCoroutine = StartCoroutine(StartLongClickDetection());
    }

    /// <summary>
    /// Called on pointer up event: If we have a valid bar item, it's considered a short click
    /// </summary>
    public void HandleOnPointerUp()
    {
        // A drag in progress suppresses both kinds of click.
        if (isPossibleLongClick && !isDragging)
        {
            TriggerShortClick();
        }
        isPossibleLongClick = false;
    }

    /// <summary>
    /// Called on begin drag event by the delegate object
    /// </summary>
    public void HandleOnBeginDrag()
    {
        isDragging = true;
    }

    /// <summary>
    /// Called on end drag event by the delegate object
    /// </summary>
    public void HandleOnEndDrag()
    {
        isDragging = false;
    }

    /// <summary>
    /// Adds event triggers for pointer events and register the handling methods
    /// </summary>
    private void AddEventTriggers()
    {
        // Add pointer event triggers to detect short or long clicks
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.PointerDown, HandleOnPointerDown);
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.PointerUp, HandleOnPointerUp);

        // Add drag event triggers
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.BeginDrag, HandleOnBeginDrag);
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.EndDrag, HandleOnEndDrag);
    }

    private void TriggerShortClick()
    {
        if(onClickCallback != null)
        {
            onClickCallback(this, false);
        }
    }

    private void TriggerLongClick()
    {
		// This is cleared before the callback so the release that follows a long press does not
		// also fire a short click.
		isPossibleLongClick = false;
        if (onClickCallback != null)
        {
            onClickCallback(this, true);
        }
    }

    IEnumerator StartLongClickDetection()
    {
        // Holding past 0.2 s fires the long click while the finger is still down; releasing
        // earlier makes it a short click.
        yield return new WaitForSeconds(longClickTime);
        if (isPossibleLongClick && !isDragging)
        {
            TriggerLongClick();
        }
    }
}
