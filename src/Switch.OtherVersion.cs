/*
 * Provides a two-state switch drawn as a Slider moving between 0 and 1. Toggle and the end of any
 * drag flip Value, which raises OnValueChanged through a private event, while SetValueSilent
 * changes the value without raising it. Update moves the slider toward the value unless a drag is
 * in progress, and raises OnSlideFinished once the slider reaches an end after passing through a
 * middle value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Switch : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public Slider Slider;

    [Serializable]
    public class SwitchValueChangedEvent : UnityEngine.Events.UnityEvent<bool> { }

    public SwitchValueChangedEvent OnValueChanged;
    public SwitchValueChangedEvent OnSlideFinished;

    private event EventHandler ValueChanged;

    private bool selected = false;

    private bool val = false;
    public bool Value
    {
        get { return val; }
        set
        {
            if (val != value)
            {
                val = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, System.EventArgs.Empty);
                }
            }
        }
    }

    private void Awake()
    {
        Slider.value = Value ? 1 : 0;
        ValueChanged += Switch_ValueChanged;
    }

    private void Switch_ValueChanged(object sender, EventArgs e)
    {
        OnValueChanged.Invoke(this.Value);
    }

    public void Toggle()
    {
        AudioManager.Play(AudioManager.UISound.BUTTON_CLICK, 1f, false);
        Value = !Value;
    }

    public void SetValueSilent(bool value, bool animate = true)
    {
        // Writes the field directly, bypassing the setter, so no change event fires; with animate
        // true Update slides the slider over.
        this.val = value;
        if (!animate)
        {
            Slider.value = Value ? 1 : 0;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        selected = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        selected = false;
        // Every completed drag toggles, whatever direction it went.
        Toggle();
    }

    bool isSliding = false;
    private void Update()
    {
        if (selected)
        {
            return;
        }

        // Whole-number sliders jump straight to 0 or 1, never sit between them, and so never raise
        // OnSlideFinished.
        if(Slider.wholeNumbers)
        {
            Slider.value = Value ? 1 : 0;
        }
        else
        {
            Slider.value = Drasaren.DSPUtilities.Interpolation.StepSmall(Slider.value, Value ? 1 : 0);
        }

        if(Slider.value > 0 && Slider.value < 1)
        {
            isSliding = true;
        }
        else if(isSliding)
        {
            isSliding = false;
            OnSlideFinished.Invoke(Value);
        }
    }
}
