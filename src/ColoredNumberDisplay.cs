/*
 * A Unity component that shows an integer in a Text next to an Icon, and dims both to a faint
 * fixed color when the value is zero or less. Setting Value raises ValueChanged only when the
 * number actually changes, and Awake wires that event to UpdateValue, so every later change
 * redraws the display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ColoredNumberDisplay : MonoBehaviour
{
    protected static readonly Color ZeroColor = new Color(228f / 255f, 233f / 255f, 245f / 255f, 0.3f); // Color E4E9F5, at 30% opacity

    public Image Icon;
    public Text Text;

    protected Color defaultColor;

    private int value;

    public event EventHandler ValueChanged;

    public int Value
    {
        get { return value; }
        set
        {
            if (this.value != value)
            {
                this.value = value;
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    private void Awake()
    {
        // This captures the inspector color before UpdateValue can replace it with ZeroColor.
        defaultColor = Text.color;

        ValueChanged += ColoredNumberDisplay_ValueChanged;
        UpdateValue();
    }

    private void ColoredNumberDisplay_ValueChanged(object sender, EventArgs e)
    {
        UpdateValue();
    }

    protected virtual void UpdateValue()
    {
        Text.text = Value.ToString();
        Color color = Value > 0 ? defaultColor : ZeroColor;
        Icon.color = color;
        Text.color = color;
    }
}
