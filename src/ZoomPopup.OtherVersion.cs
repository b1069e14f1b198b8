/*
 * Links a popup's zoom slider to two injected callbacks: the first receives each new slider value,
 * and the second runs when a drag on the slider ends, through an EndDrag trigger added in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ZoomPopup : PositionedPopup {

    private Action<float> ZoomWithSliderAndRedrawNotationObjectMethod;
    private Action ZoomWithSliderAndRedrawNotationObjectEndedMethod;
    [SerializeField] private Slider zoomSlider;


    protected override void Awake() {
        base.Awake();
        pointerXOffset = 80;
        AddZoomEventTriggers();
    }

    public void InjectDependencies(
        Action<float> zoomWithSliderAndRedrawNotationObjectMethod,
        Action zoomWithSliderAndRedrawNotationObjectEndedMethod,
        float currentSliderValue = 0
    ) {
        // The callbacks are stored before the slider value is set, so any change event raised by
        // that assignment already finds them.
        ZoomWithSliderAndRedrawNotationObjectMethod = zoomWithSliderAndRedrawNotationObjectMethod;
        ZoomWithSliderAndRedrawNotationObjectEndedMethod = zoomWithSliderAndRedrawNotationObjectEndedMethod;
        zoomSlider.value = currentSliderValue;
    }

    public void OnSliderValueChanged(float newValue) {
        ZoomWithSliderAndRedrawNotationObjectMethod(newValue);
    }

    public void OnSliderValueChangeEnded() {
        ZoomWithSliderAndRedrawNotationObjectEndedMethod();
    }

    private void AddZoomEventTriggers() {
        // EndDrag fires only after a drag has begun, so a plain click on the slider never reaches
        // the ended callback.
        EventTriggerHelper.AddEventTrigger(zoomSlider.gameObject, EventTriggerType.EndDrag, OnSliderValueChangeEnded);
    }
}
