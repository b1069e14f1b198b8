/*
 * Lets the user pick a time signature from two scrollable columns of TimeSignatureButton children,
 * one for the nominator and one for the denominator. Awake collects the buttons in child order and
 * then registers their triggers, so PopulateButtons must run first. A click stores the button's
 * Value and highlights that button. Assigning Nominator or Denominator does the same and also
 * scrolls that column to the chosen button. Drags that start on buttons are forwarded to the
 * enclosing ScrollRect. A background click reports both values and the sync line through the
 * injected callback before the base class closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimeSignaturePopup : PositionedPopup
{
    [SerializeField] private Transform nominatorButtonRoot;
    [SerializeField] private Transform denominatorButtonRoot;

    [SerializeField] private ScrollRect nominatorScrollRect;
    [SerializeField] private ScrollRect denominatorScrollRect;

    [SerializeField] private Color highlightedColor;
    [SerializeField] private Color normalColor;
    [SerializeField] private Color normalTextColor;

    private List<TimeSignatureButton> nominatorButtons;
    private List<TimeSignatureButton> denominatorButtons;

    /// <summary>
    /// Both backing fields stay 0 until a click or an assignment, so closing without either reports
    /// 0 for both values.
    /// </summary>
    private int nominatorBackingField;
    public int Nominator
    {
        get
        {
            return nominatorBackingField;
        }
        set
        {
            // Assignment passes userInitiated false, which scrolls the column to the match; clicks
            // pass true and do not scroll.
            SetNominator(value, false);
        }
    }
    private int denominatorBackingField;
    public int Denominator
    {
        get
        {
            return denominatorBackingField;
        }
        set
        {
            SetDenominator(value, false);
        }
    }
    
    private Action<int?, int?, AudioSyncLine> updateTimeSignatureCallback;
    private AudioSyncLine syncLine;

    /// Mark: - Initializing

    protected override void Awake()
    {
        base.Awake();
        PopulateButtons();
        AddTimeSignatureEventTriggers();
    }

    public void InjectDependencies(AudioSyncLine syncLine, Action<int?, int?, AudioSyncLine> callback)
    {
        this.syncLine = syncLine;
        updateTimeSignatureCallback = callback;
    }

    public override void SetPopupPointerDirection(ExtensionMethods.CanvasCoordinateExtensions.Direction pointerDirection)
    {
        // Unlike the base version, no anchors are set. The size is used only for DOWN; for
        // example, a 300 by 200 popup puts the pointer at (150, -105).
        Vector2 size = gameObject.GetComponent<RectTransform>().sizeDelta;
        switch (pointerDirection)
        {
            case ExtensionMethods.CanvasCoordinateExtensions.Direction.LEFT :
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
            case ExtensionMethods.CanvasCoordinateExtensions.Direction.DOWN :
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(size.x / 2, -size.y / 2 - 5);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;
            default:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-5, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
        }
    }

    protected override void HandleBackgroundClick()
    {
        // InjectDependencies must have run, since a null callback throws here and the popup stays
        // open.
        updateTimeSignatureCallback(Nominator, Denominator, syncLine);
        base.HandleBackgroundClick();
    }

    /// Mark: - UI Updates

    private void AddTimeSignatureEventTriggers()
    {
        // Nominator buttons forward begin, drag and end events to their ScrollRect; denominator
        // buttons forward only Drag.
        foreach (TimeSignatureButton nominatorButton in nominatorButtons)
        {
            nominatorButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleNominatorClick);
            nominatorButton.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleButtonBeginDrag);
            nominatorButton.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleButtonDrag);
            nominatorButton.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleButtonEndDrag);
        }
        foreach (TimeSignatureButton denominatorButton in denominatorButtons)
        {
            denominatorButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleDenominatorClick);
            denominatorButton.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleButtonDrag);
        }
    }

    private void HandleButtonBeginDrag(BaseEventData arg0)
    {
        // The ScrollRect is found from the EventSystem's selected object, three parents up and
        // then through GetComponentInParent, so this depends on that exact nesting. Drag events
        // carry PointerEventData, so the cast holds.
        var scrollRect = arg0.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollRect.OnBeginDrag((PointerEventData)arg0);
    }

    private void HandleButtonEndDrag(BaseEventData arg0)
    {
        var scrollRect = arg0.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollRect.OnEndDrag((PointerEventData)arg0);
    }

    private void HandleButtonDrag(BaseEventData arg0)
    {
        var scrollRect = arg0.selectedObject.gameObject.transform.parent.parent.parent.GetComponentInParent<ScrollRect>();
        scrollRect.OnDrag((PointerEventData) arg0);
    }

    private void HandleNominatorClick(BaseEventData arg0)
    {
        // Reads Value from the currently selected object, so that object must carry a
        // TimeSignatureButton.
        SetNominator(arg0.selectedObject.GetComponent<TimeSignatureButton>().Value);
    }

    private void HandleDenominatorClick(BaseEventData arg0)
    {
        SetDenominator(arg0.selectedObject.GetComponent<TimeSignatureButton>().Value);
    }

    private void SetNominator(int nominator, bool userInitiated = true)
    {
        nominatorBackingField = nominator;
        SetActiveButton(nominatorButtons, nominator, nominatorScrollRect, userInitiated);
    }

    private void SetDenominator(int denominator, bool userInitiated = true)
    {
        denominatorBackingField = denominator;
        SetActiveButton(denominatorButtons, denominator, denominatorScrollRect, userInitiated);
    }

    private void SetActiveButton(List<TimeSignatureButton> buttons, int numeratorChoice, ScrollRect scrollRect, bool userInitiated)
    {
        // Every button whose Value matches is highlighted and the rest are reset; with no match
        // none is highlighted, though the backing field still keeps the value.
        foreach (TimeSignatureButton b in buttons)
        {
            if (b.Value == numeratorChoice)
            {
                SetButtonColor(b.gameObject, true);
                if (!userInitiated)
                {
                    ScrollTo(scrollRect, b.transform);
                }
            }
            else
            {
                SetButtonColor(b.gameObject, false);
            }
        }
    }

    private void SetButtonColor(GameObject button, bool selected)
    {
        // The first Image among the button's children, the button itself included, takes the fill,
        // and the Text under it takes the label; selected buttons swap colors, using normalColor
        // for the text.
        Image buttonImage = button.GetComponentInChildren<Image>();
        Text buttonText = buttonImage.GetComponentInChildren<Text>();
        buttonImage.color = selected ? highlightedColor : normalColor;
        buttonText.color = selected ? normalColor : normalTextColor;
    }

    private void ScrollTo(ScrollRect scrollRect, Transform button)
    {
        // With 10 children, index 0 gives |0 - 1| = 1, which shows the top; index 5 gives 0.5 and
        // index 9 gives 0.1.
        float normalizedPosition = Mathf.Abs(button.GetSiblingIndex() / (float) button.parent.childCount - 1);
        scrollRect.verticalNormalizedPosition = normalizedPosition;
    }

    private void PopulateButtons()
    {
        nominatorButtons = new List<TimeSignatureButton>();
        denominatorButtons = new List<TimeSignatureButton>();
        // Each child of a root must carry a TimeSignatureButton, or a null entry lands in the list
        // and the trigger setup fails.
        foreach (Transform nominatorButton in nominatorButtonRoot)
        {
            nominatorButtons.Add(nominatorButton.GetComponent<TimeSignatureButton>());
        }
        foreach (Transform denominatorButton in denominatorButtonRoot)
        {
            denominatorButtons.Add(denominatorButton.GetComponent<TimeSignatureButton>());
        }
    }
}
