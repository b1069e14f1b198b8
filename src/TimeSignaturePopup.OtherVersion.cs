/*
 * Lets the user pick the two numbers of a time signature from two groups of buttons and passes the
 * choice to an injected callback on a click outside the popup. Awake wires the outside click and
 * every child button of both groups. A click reads the number from the button's label, highlights
 * that button and stores the value. Drag events on the buttons are forwarded to an enclosing
 * ScrollRect so the button lists can still scroll. nominator and denominator stay null until a
 * button in their group is clicked, and are passed to the callback as they are.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimeSignaturePopup : MonoBehaviour
{
    // Private Fields
    private GameObject outsideClickDetector;
    /// <summary>
    /// Each direct child is treated as a button whose label text is its number.
    /// </summary>
    public GameObject nominatorButtons;
    public GameObject denominatorButtons;

    public Color highlightedColor;
    public Color normalColor;
    public Color normalTextColor; 

    private AudioSyncLine syncLine;

    // Cached references for dependancy injection
    private Action<int?, int?, AudioSyncLine> updateTimeSignatureCallback;

    // Public Properties
    public int? nominator
    {
        get;
        set;
    }
    public int? denominator
    {
        get;
        set;
    }
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened popup.
    /// </summary>
    public static TimeSignaturePopup Instance { get; set; }

    // Public Methods
    private void Awake()
    {
        Instance = this;
        outsideClickDetector = transform.Find("OutsideClickDetector").gameObject;
        AddEventTriggers();
    }

    public void InjectDependencies(AudioSyncLine syncLine, 
        Action<int?, int?, AudioSyncLine> updateTimesignatureCallback)
    {
        this.syncLine = syncLine;
        this.updateTimeSignatureCallback = updateTimesignatureCallback;
    }

    public void SetPopupPointerDirection(UxGameUtils.PopupPointingDirection pointerDirection)
    {
        GameObject pointer = transform.Find("PopupPointer").gameObject;
        Vector2 ownSize = gameObject.GetComponent<RectTransform>().sizeDelta;

        switch (pointerDirection)
        {
            case UxGameUtils.PopupPointingDirection.LEFT:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5f, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;

            // DOWN places the pointer just below the bottom centre, turned 90 degrees; for a 200
            // by 100 popup it sits at (100, -55). Other directions use the LEFT offset.
            case UxGameUtils.PopupPointingDirection.DOWN:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(ownSize.x / 2, -ownSize.y / 2 - 5F);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;

            default:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5F, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
        }
    }

    // Private Methods
    private void AddEventTriggers()
    {
        EventTriggerHelper.AddEventTrigger(outsideClickDetector, EventTriggerType.PointerClick, HandleOutsideOnClick);

        foreach (Transform child in nominatorButtons.transform)
        {
            // Nominator buttons forward begin, drag and end events to the scroll view; denominator
            // buttons forward only Drag.
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.PointerClick, HandleNominatorClick);
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.BeginDrag, HandleButtonBeginDrag);
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.Drag, HandleButtonDrag);
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.EndDrag, HandleButtonEndDrag);
        }

        foreach (Transform child in denominatorButtons.transform)
        {
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.PointerClick, HandleDenominatorClick);
            EventTriggerHelper.AddEventTrigger(child.gameObject, EventTriggerType.Drag, HandleButtonDrag);
        }
    }

    private void HandleButtonBeginDrag(BaseEventData eventData)
    {
        // The ScrollRect is searched upward from the great-grandparent of the selected button, so
        // this depends on the button's depth in the hierarchy.
        ScrollRect scrollrect = eventData.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollrect.OnBeginDrag(eventData as PointerEventData);
    }

    private void HandleButtonEndDrag(BaseEventData eventData)
    {
        ScrollRect scrollrect = eventData.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollrect.OnEndDrag(eventData as PointerEventData);
    }

    private void HandleButtonDrag(BaseEventData eventData)
    {
        ScrollRect scrollrect = eventData.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollrect.OnDrag(eventData as PointerEventData);
    }

    // Event Handlers
    private void HandleOutsideOnClick()
    {
        // Either value may still be null here, meaning no button of that group was clicked.
        updateTimeSignatureCallback(nominator, denominator, syncLine);
        Destroy(gameObject);
    }

    private void HandleNominatorClick(BaseEventData eventData)
    {
        int number;
        // If the label is not a whole number, TryParse leaves number at 0, and 0 is stored.
        Int32.TryParse(eventData.selectedObject.GetComponentInChildren<Text>().text, out number);
        // All nominator buttons are reset before the clicked one is highlighted, so at most one of
        // them stays highlighted.
        SetNominatorColorsDeactive();
        SetButtonColorActive(eventData.selectedObject);
        nominator = number;
    }

    private void HandleDenominatorClick(BaseEventData eventData)
    {
        int number;
        Int32.TryParse(eventData.selectedObject.GetComponentInChildren<Text>().text, out number);
        SetDenominatorColorsDeactive();
        SetButtonColorActive(eventData.selectedObject);
        denominator = number;
    }

    private void SetButtonColorActive(GameObject button)
    {
        // Colours the first Image on or under the button and the first Text under that image; when
        // highlighted, the label takes normalColor, otherwise normalTextColor.
        Image buttonImg = button.GetComponentInChildren<Image>();
        Text text = buttonImg.GetComponentInChildren<Text>();

        buttonImg.color = highlightedColor;
        text.color = normalColor;
    }

    private void SetButtonColorDeactive(GameObject button)
    {
        Image buttonImg = button.GetComponentInChildren<Image>();
        Text text = buttonImg.GetComponentInChildren<Text>();

        buttonImg.color = normalColor;
        text.color = normalTextColor;
    }

    private void SetNominatorColorsDeactive()
    {
        foreach (Transform child in nominatorButtons.transform)
        {
            SetButtonColorDeactive(child.gameObject);
        }
    }

    private void SetDenominatorColorsDeactive()
    {
        foreach (Transform child in denominatorButtons.transform)
        {
            SetButtonColorDeactive(child.gameObject);
        }
    }
}
