/*
 * Lets the user pick a time range on a video timeline. The left handler's world x sets the start
 * time, the slider value is the length after that start, and an optional pause handler marks one
 * pause time. Positions map linearly to seconds between leftStartPoint and rightEndPoint over
 * totalTime, and Awake measures that span before any time conversion. Each left-handler move goes
 * through UpdateSliderLeftValues, which clamps to the limits, drags the slider edge and raises
 * OnMarginsUpdate, which a linked slider listens to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BidirectionalSlider : MonoBehaviour
{
    /// <summary>
    /// Raised after every left-handler move and by Initialize, SetupSlider and UpdateRightMargin; a
    /// linked slider subscribes in its Awake to refresh its limits.
    /// </summary>
    public UnityEvent OnMarginsUpdate;

    [Header("Slider Components")]
    [SerializeField] private RectTransform sliderRect;
    [SerializeField] private RectTransform leftHandler;
    [SerializeField] private RectTransform rightHandler;
    [SerializeField] private RectTransform pauseHandler;
    [SerializeField] private RectTransform videoKnob;
    [SerializeField] private Slider slider;

    [SerializeField] private BidirectionalSlider linkedSlider;
    [SerializeField] private RectTransform leftStartPoint;
    [SerializeField] private RectTransform rightEndPoint;

    /// <summary>
    /// World-space x bounds for the left handler, enforced by the clamp in UpdateSliderLeftValues.
    /// </summary>
    private float limitRight;
    private float limitLeft;

    private float handlerWidth;
    private float leftMarginStart;
    private float rightMarginSeparation;
    private float startTimeSelected;
    private float totalTime;
    private float timelineWidth;

    public float StartTime
    {
        get { return startTimeSelected; }
    }

    public float EndTime
    {
        // The slider value holds the selected length, not an end position, so the end is start
        // plus length.
        get { return startTimeSelected + slider.value; }
    }

    public List<float> PauseTimes
    {
        // Same mapping as SetupTimeData but without the handler-width offset: with the timeline
        // from 100 to 900 and totalTime 60, x = 300 gives (300 - 100) * 60 / 800 = 15. The list
        // has exactly one entry.
        get { return new List<float> { Mathf.Clamp((pauseHandler.position.x - leftMarginStart) * totalTime / timelineWidth, 0, totalTime) }; }
    }

    public float LeftLimit
    {
        get { return limitLeft; }
        set
        {
            limitLeft = value;
            // The handler is pulled back inside, and the start time recomputed, only when it sits
            // left of the new bound.
            if (leftHandler.position.x < limitLeft)
            {
                UpdateSliderLeftValues(limitLeft);
                SetupTimeData();
            }
        }
    }

    public float RightLimit
    {
        get { return limitRight; }
        set
        {
            limitRight = value;
            // Checks the left handler against the new right bound and moves it back when it lies
            // beyond.
            if (leftHandler.position.x > limitRight)
            {
                UpdateSliderLeftValues(limitRight);
                SetupTimeData();
            }
        }
    }

    public float ReferenceLeftLimit
    {
        get { return leftHandler.position.x;  }
    }

    public float ReferenceRightLimit
    {
        get { return rightHandler.position.x - rightMarginSeparation; }
    }

    private void Awake()
    {
        handlerWidth = leftHandler.UIWidth() * leftHandler.localScale.x;
        leftMarginStart = leftStartPoint.position.x;
        LeftLimit = leftHandler.position.x;

        // Keeps the left handler's range 1.3 handler widths short of the right handler.
        rightMarginSeparation = handlerWidth * 1.3f;
        RightLimit = rightHandler.position.x - rightMarginSeparation;

        // Measured once; a zero width makes every time conversion divide by zero.
        timelineWidth = rightEndPoint.position.x - leftMarginStart;

        if (linkedSlider != null)
        {
            linkedSlider.OnMarginsUpdate.AddListener(UpdateLimits);
        }
    }

    public void UpdateLimits()
    {
        LeftLimit = linkedSlider.ReferenceLeftLimit;
        RightLimit = linkedSlider.ReferenceRightLimit;
    }

    public void Initialize(float totalTime, float leftLimit, bool showPauseHandler = false)
    {
        this.totalTime = totalTime;
        slider.maxValue = this.totalTime;
        slider.value = slider.minValue;

        if (pauseHandler != null)
        {
            pauseHandler.gameObject.SetActive(showPauseHandler);
        }

        gameObject.SetActive(true);
        // InitSliderConfig places the handler first, because SetupTimeData reads its new x to
        // derive the start time and the slider maximum.
        InitSliderConfig(leftLimit);
        SetupTimeData();
    }

    private void InitSliderConfig(float leftReferenceLimit)
    {
        UpdateSliderLeftValues(leftReferenceLimit - handlerWidth);

        if (pauseHandler != null)
        {
            Vector3 pauseHandlerPosition = pauseHandler.position;
            pauseHandlerPosition.x = limitRight + handlerWidth;
            pauseHandler.position = pauseHandlerPosition;
        }

        if (OnMarginsUpdate != null)
        {
            OnMarginsUpdate.Invoke();
        }
    }

    public void SetupSlider(float startTime, float endTime, List<float> pauseTimes)
    {
        SetSliderStartTime(startTime);
        // Stores the length: start 10 and end 25 give 15, which Unity's Slider clamps to the
        // maxValue that SetSliderStartTime just set.
        float value = endTime - startTime;
        slider.value = value;
        if (pauseHandler != null && pauseTimes != null && pauseTimes.Count > 0)
        {
            Vector3 position = pauseHandler.position;
            // Only the first pause time is used: 15 s maps to x = 100 + 15 * 800 / 60 = 300 on the
            // timeline above.
            position.x = leftMarginStart + pauseTimes[0] * timelineWidth / totalTime;
            pauseHandler.position = position;
        }

        if (OnMarginsUpdate != null)
        {
            OnMarginsUpdate.Invoke();
        }
    }

    public void OnDrag(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            UpdateSliderLeftValues(pointerData.position.x);
        }
    }

    public void OnEndDrag(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            UpdateSliderLeftValues(pointerData.position.x);

            SetupTimeData();
        }
    }

    private void SetupTimeData()
    {
        // Handler x plus its width, measured from the timeline start, scaled to seconds and
        // clamped to 0..totalTime: (500 - 100) * 60 / 800 = 30 s.
        startTimeSelected = Mathf.Clamp((leftHandler.position.x + handlerWidth - leftMarginStart) * totalTime / timelineWidth, 0, totalTime);
        // The length cannot run past the end, so a start of 30 out of 60 leaves a maximum of 30.
        slider.maxValue = totalTime - startTimeSelected;
    }

    public void OnDragPause(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            Vector3 position = pauseHandler.position;
            // Keeps the pause marker between the left handler's right side and the right limit
            // plus one handler width.
            position.x = Mathf.Clamp(pointerData.position.x, leftHandler.position.x + handlerWidth, RightLimit + handlerWidth);
            pauseHandler.position = position;
        }
    }

    public void OnDoubleClick(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            if (pointerData.clickCount == 2)
            {
                if (VideoEditorMenuPage.Visible.Value)
                {
                    VideoEditorMenuPage.Instance.ShowTimePicker(this);
                }
            }
        }
    }

    public void SetSliderStartTime(float startTime)
    {
        // Inverse of the SetupTimeData mapping, minus handlerWidth so that it reads back the same
        // start, with leftStartPoint.offsetMin.x added on top.
        UpdateSliderLeftValues(leftStartPoint.offsetMin.x + leftMarginStart - handlerWidth + startTime * timelineWidth / totalTime);
        SetupTimeData();
    }

    public void UpdateRightMargin()
    {
        if (OnMarginsUpdate != null)
        {
            OnMarginsUpdate.Invoke();
        }
    }

    public void UpdateSliderLeftValues(float leftReferenceLimit)
    {
        Vector3 pos = leftHandler.position;
        // Every handler move is clamped here, including the moves made by the LeftLimit and
        // RightLimit setters.
        pos.x = Mathf.Clamp(leftReferenceLimit, LeftLimit, RightLimit);
        leftHandler.position = pos;
        Vector2 minOffset = sliderRect.offsetMin;
        minOffset.x = leftHandler.anchoredPosition.x + handlerWidth;
        sliderRect.offsetMin = minOffset;

        if (OnMarginsUpdate != null)
        {
            OnMarginsUpdate.Invoke();
        }
    }
}
