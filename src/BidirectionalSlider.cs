/*
 * Drives a two-handle time-range picker: the left handle's world x sets a start time, and a Unity
 * Slider's value, in seconds from that start, sets the end time. A handle's x becomes a time
 * through its distance from the left start point over the timeline width, times the total
 * duration. Initialize must run after Awake to set the duration before any time is read. Each
 * left-handle move raises OnMarginsUpdate. A linked slider listening to that event takes this
 * slider's left handle and right edge as its own limits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BidirectionalSlider : MonoBehaviour
{
    /// <summary>
    /// Raised after a left-handle reposition, a configuration call or an explicit right-margin
    /// update; a linked slider subscribes to it in its Awake.
    /// </summary>
    public UnityEvent OnMarginsUpdate;
    [Header("Slider Components")]
    [SerializeField]
    private RectTransform sliderRect;
    [SerializeField]
    private RectTransform leftHandler;
    [SerializeField]
    private RectTransform rightHandler;
    [SerializeField]
    private PauseEditorHandler pauseHandler;
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private BidirectionalSlider linkedSlider;
    [SerializeField]
    private RectTransform leftStartPoint;
    [SerializeField]
    private RectTransform rightEndPoint;
    [SerializeField]
    private GameObject fillArea;
    /// <summary>
    /// World x bounds that UpdateSliderLeftValues clamps the left handle between.
    /// </summary>
    private float limitRight;
    private float limitLeft;
    private float handlerWidth;
    /// <summary>
    /// World x of the timeline's zero point; every time conversion measures from here.
    /// </summary>
    private float leftMarginStart;
    /// <summary>
    /// Gap kept left of the right handle, set in Awake to 1.3 handle widths.
    /// </summary>
    private float rightMarginSeparation;
    private TimeSpan totalTime;
    private List<RectTransform> pauseHandlersList;
    /// <summary>
    /// World distance from the left start point to the right end point, standing for the whole
    /// duration.
    /// </summary>
    private float timelineWidth;
    private TimeSpan startTimeSelected = TimeSpan.Zero;

    public TimeSpan StartTime => startTimeSelected;

    /// <summary>
    /// The slider's value is a length in seconds, so the end time is the start plus that length.
    /// </summary>
    public TimeSpan EndTime => startTimeSelected + TimeSpan.FromSeconds((float)slider.value);

    public List<TimeSpan> PauseTimes
    {
        get
        {
            var sTime = StartTime;
            var eTime = EndTime;
            var retVal = new List<TimeSpan>();
            for (int i = 0; i < pauseHandlersList.Count; i++)
            {
                var handlerX = pauseHandlersList[i].position.x;
                // Converts the handle's x to seconds clamped to the duration; for example, with
                // leftMarginStart 100, timelineWidth 400 and a 60 s duration, x 300 gives
                // 200*60/400 = 30 s.
                var timeAtPause = TimeSpan.FromSeconds(Mathf.Clamp((handlerX - leftMarginStart) * totalTime.ToSeconds()/ timelineWidth, 0f, totalTime.ToSeconds()));
                // Pauses outside the selected range are dropped, and kept ones are returned
                // relative to the start time.
                if(timeAtPause >= sTime && timeAtPause <= eTime)
                    retVal.Add(timeAtPause - startTimeSelected);
            }
            return retVal;
        }
    }

    public float LeftLimit
    {
        get
        {
            return limitLeft;
        }
        set
        {
            limitLeft = value;
            // Moves the handle only when it now sits left of the new limit; the move also
            // recomputes the start time.
            if (leftHandler.position.x < limitLeft)
            {
                this.UpdateSliderLeftValues(limitLeft);
                this.SetupTimeData();
            }
        }
    }

    public float RightLimit
    {
        get
        {
            return limitRight;
        }
        set
        {
            limitRight = value;
            // Pulls the left handle back when it is beyond the new right limit.
            if (leftHandler.position.x > limitRight)
            {
                this.UpdateSliderLeftValues(limitRight);
                this.SetupTimeData();
            }
        }
    }

    public float ReferenceLeftLimit
    {
        get
        {
            // Read by a linked slider as its own left limit.
            return leftHandler.position.x;
        }
    }

    public float ReferenceRightLimit
    {
        get
        {
            return rightHandler.position.x - rightMarginSeparation;
        }
    }

    public float HandlerWidth => handlerWidth;

    private void Awake()
    {
        pauseHandlersList = new List<RectTransform>();
        // Handle width scaled by the handle's local x scale.
        this.handlerWidth = this.leftHandler.GetSizeDeltaX() * leftHandler.localScale.x;
        this.leftMarginStart = this.leftStartPoint.position.x;
        // The handle starts at this limit, so the setter's check does not move it here.
        this.LeftLimit = this.leftHandler.position.x;
        this.rightMarginSeparation = this.handlerWidth * 1.3f;
        this.RightLimit = this.rightHandler.position.x -  this.rightMarginSeparation;
        this.timelineWidth = this.rightEndPoint.position.x - this.leftMarginStart;
        if (this.linkedSlider != null)
            linkedSlider.OnMarginsUpdate.AddListener(UpdateLimits);
    }

    public void UpdateLimits()
    {
        // Left is set first, so any handle move it triggers clamps against the previous right
        // limit.
        LeftLimit = this.linkedSlider.ReferenceLeftLimit;
        RightLimit = this.linkedSlider.ReferenceRightLimit;
    }

    public void Initialize(TimeSpan duration, float lowerLimit, bool mustAddPauseHandle = false)
    {
        this.totalTime = duration;
        // Starts at the full duration; SetupTimeData later narrows it to the time left after the
        // start.
        this.slider.maxValue = this.totalTime.ToSeconds();
        this.slider.value = slider.minValue;
        if (this.pauseHandler != null)
            this.pauseHandler.gameObject.SetActive(mustAddPauseHandle);
        this.gameObject.SetActive(true);
        // The handle must be placed before SetupTimeData reads its x.
        this.InitSliderConfig(lowerLimit);
        SetupTimeData();
    }

    private void InitSliderConfig(float lowerLimit)
    {
        // Starts at 1 to keep the first entry, the serialized pause handle added below, and
        // destroy only the handles appended after it.
        for(int i = 1; i < pauseHandlersList.Count; i++)
        {
            Destroy(this.pauseHandlersList[i].gameObject);
        }
        pauseHandlersList.Clear();
        if (this.pauseHandler != null)
            pauseHandlersList.Add(this.pauseHandler.RectTransform);

        // Subtracts one handle width so that x + width, the point SetupTimeData measures from,
        // lands on lowerLimit, subject to the limits clamp.
        this.UpdateSliderLeftValues(lowerLimit - this.handlerWidth);
        if(this.pauseHandler != null)
        {
            var position = this.pauseHandler.RectTransform.position;
            // Parks the pause handle one handle width past the right limit.
            position.x = this.limitRight + this.handlerWidth;
            this.pauseHandler.RectTransform.position = position;
        }

        this.OnMarginsUpdate?.Invoke();
    }

    public void SetupHandlesVisibility(bool renderOnlyInitialHandle)
    {
        this.rightHandler.gameObject.SetActive(!renderOnlyInitialHandle);
        if (this.fillArea != null)
            this.fillArea.SetActive(!renderOnlyInitialHandle);
    }

    public void SetupSlider(TimeSpan startTime, TimeSpan endtime, List<TimeSpan> pauseTimes = null)
    {
        this.SetSliderStartTime(startTime);
        var distanceTimeSpan = endtime - startTime;
        // Stores the range length, not the end: start 10 s and end 25 s give 15. The start is set
        // first because it sets maxValue, and a Unity Slider keeps its value within min and max.
        this.slider.value = distanceTimeSpan.ToSeconds();
        if(this.pauseHandler != null && pauseTimes != null && pauseTimes.Count > 0)
        {
            var position = this.pauseHandler.RectTransform.position;
            // Inverse of the x-to-time conversion: 30 s of 60 over a width of 400 from 100 gives x
            // 300.
            position.x = this.leftMarginStart + (pauseTimes[0].ToSeconds() * this.timelineWidth) / totalTime.ToSeconds();
            this.pauseHandler.RectTransform.position = position;
            for (int i = 1; i < pauseTimes.Count; i++)
            {
                var pauseXPos = this.leftMarginStart + (pauseTimes[i].ToSeconds() * this.timelineWidth) / totalTime.ToSeconds();
                // Each pause after the first gets a duplicated handle.
                this.pauseHandler.DuplicatePauseHandlerAt(pauseXPos);
            }
        }
        else if(this.pauseHandler != null)
        {
            // No pauses given, so the single handle goes back to its reset position.
            this.pauseHandler.ResetPosition();
        }
        this.OnMarginsUpdate?.Invoke();
    }

    public void OnDrag(BaseEventData data)
    {
        var pointerData = data as PointerEventData;

        if (pointerData != null)
        {
            // Only moves the handle while dragging; the start time is recomputed when the drag
            // ends.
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
        // Time is taken at the handle's right edge: x 80, width 20, leftMarginStart 100,
        // timelineWidth 400 and 60 s give (80+20-100)*60/400 = 0 s.
        this.startTimeSelected = TimeSpan.FromSeconds(Mathf.Clamp((this.leftHandler.position.x + this.handlerWidth - this.leftMarginStart) * totalTime.ToSeconds() / this.timelineWidth, 0f, totalTime.ToSeconds()));
        // Caps the range length so the end time cannot pass the total duration.
        slider.maxValue = (totalTime - startTimeSelected).ToSeconds();
    }

    public void OnDoubleClick(BaseEventData data)
    {
        var pointerData = data as PointerEventData;
        // Needs an exact double click and the editor page to be visible.
        if (pointerData != null && pointerData.clickCount == 2 && VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.Instance.ShowTimePicker(this);
        }
    }

    public void SetSliderStartTime(TimeSpan startTime)
    {
        // Inverts the SetupTimeData formula, subtracting the handle width so that x + width maps
        // back to startTime; the start point's left offset is added too.
        this.UpdateSliderLeftValues(this.leftStartPoint.offsetMin.x + this.leftMarginStart - this.handlerWidth + (startTime.ToSeconds() * this.timelineWidth) / totalTime.ToSeconds());
        this.SetupTimeData();
    }

    public void UpdateRightMargin()
    {
        this.OnMarginsUpdate?.Invoke();
    }

    public void UpdateSliderLeftValues(float xValue)
    {
        var position = this.leftHandler.position;
        position.x = Mathf.Clamp(xValue, this.LeftLimit, this.RightLimit);
        this.leftHandler.position = position;
        var sliderOffset = this.sliderRect.offsetMin;
        // The slider body's left edge follows the handle's right edge in anchored coordinates,
        // while the clamp above works in world x.
        sliderOffset.x = this.leftHandler.anchoredPosition.x + this.handlerWidth;
        this.sliderRect.offsetMin = sliderOffset;
        this.OnMarginsUpdate?.Invoke();
    }

    public void AddPauseToList(RectTransform rect)
    {
        // Handles added here are destroyed by the next InitSliderConfig, which keeps only the
        // first entry.
        this.pauseHandlersList.Add(rect);
    }

}
