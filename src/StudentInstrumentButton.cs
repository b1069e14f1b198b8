/*
 * Shows one of a student's instruments as a clickable icon. The icon's tint and whether it can be
 * clicked depend on whether it is the selected instrument, and clicks are reported through a
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StudentInstrumentButton : MonoBehaviour
{
    public Image Icon;
    public Color SelectedColor;
    public Color UnselectedColor = Color.white;
    public Button Button;
    
    public ButtonAnimator ButtonAnimator;

    public Action<Instrument> Callback;

    private Instrument instrument;
    
    public Instrument Instrument
    {
        get
        {
            return this.instrument;
        }
        set
        {
            // The icon lookup runs only when the instrument actually changes, so assigning the
            // same instrument again leaves the sprite untouched.
            if (value != this.instrument)
            {
                this.instrument = value;
                this.Icon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance.GetIcon(value);
            }
        }
    }

    private bool selected;

    public bool Selected
    {
        get
        {
            return this.selected;
        }
        set
        {
            this.selected = value;
            this.Icon.color = this.selected ? SelectedColor : UnselectedColor;
            // A selected button has both its Button and its ButtonAnimator disabled, so the
            // current instrument cannot be clicked or animated again.
            this.Button.enabled = !this.selected;
            this.ButtonAnimator.enabled = !this.selected;
        }
    }

    public void OnClick()
    {
        // Callback has to be assigned before any click arrives; StudentInstrumentSelector sets it
        // right after instantiating the button.
        this.Callback(this.Instrument);
    }
}
