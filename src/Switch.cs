/*
 * Implements an on/off switch drawn as a Slider. While not being dragged, the slider snaps or
 * eases toward 1 for on and 0 for off each frame. Value changes made through the property or
 * Toggle raise OnValueChanged. OnSlideFinished fires once the slider settles at an end after being
 * between 0 and 1. Ending any drag toggles the value and plays the click sound.
 */
using System;
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Switch : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public Slider Slider;
    public SwitchEventHandler OnValueChanged;
    public SwitchEventHandler OnSlideFinished;

    private bool selected;
    private bool val;
    private bool isSliding;

    private event EventHandler ValueChanged;

    public bool Value
    {
        get { return this.val; }
        set
        {
            if (this.val != value)
            {
                this.val = value;

                if (this.ValueChanged != null)
                    this.ValueChanged(this, EventArgs.Empty);
            }
        }
    }

    private void Awake()
    {
        Slider.value = Value ? 1f : 0f;
        this.ValueChanged += Switch_ValueChanged;
    }

    void Switch_ValueChanged(object sender, EventArgs e)
    {
        OnValueChanged.Invoke(this.Value);
    }

    public void Toggle()
    {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1f, false);
        this.Value = !Value;
    }

    /// <summary>
    /// Sets the value without raising OnValueChanged. With apply false the slider jumps at once.
    /// With apply true, Update moves the slider, and a non-whole-number slider still raises
    /// OnSlideFinished when it lands.
    /// </summary>
    public void SetValueSilent(bool value, bool apply = true)
    {
        this.val = value;

        if (!apply)
        {
            Slider.value = Value ? 1f : 0f;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        selected = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        selected = false;
        this.Toggle();
    }

    private void Update()
    {
        if (selected)
        {
            return;
        }

        if (Slider.wholeNumbers)
        {
            Slider.value = Value ? 1f : 0f;
        }
        else
        {
            Slider.value = Interpolation.StepSmall(Slider.value, Value ? 1f : 0f);
        }

        // A whole-number slider never rests between 0 and 1, so it never raises OnSlideFinished.
        if (Slider.value > 0f && Slider.value < 1f)
        {
            isSliding = true;
        }
        else if (isSliding)
        {
            isSliding = false;
            this.OnSlideFinished.Invoke(Value);
        }
    }

    [Serializable]
    public class SwitchEventHandler : UnityEngine.Events.UnityEvent<bool> { }

}
