/*
 * Shows an integer in a Text beside an Icon, using the text's first color when the value is
 * positive and a fixed color at 0.3 alpha otherwise; the subclass adds "/max" when a positive
 * maximum is set. Setting Value raises ValueChanged only when the value really changes, and Awake
 * hooks the redraw to that event.
 */
using UnityEngine;
using UnityEngine.UI;


public class ColoredMaxNumberDisplay : ColoredNumberDisplay
{
    private int maxValue = 0;

    public int MaxValue
    {
        set
        {
            if (maxValue != value)
            {
                maxValue = value;
                UpdateValue();
            }
        }

        get
        {
            return maxValue;
        }
    }

    protected override void UpdateValue()
    {
		base.UpdateValue();
        // With Value 3 and MaxValue 10 this shows "3/10"; with MaxValue 0 it shows "3".
        if (MaxValue > 0)
		    Text.text += "/" + MaxValue;
    }
}

/// <summary>
/// Displays a integer next to an Icon with full opacity if value is above zero, else 30% opacity
/// </summary>
public class ColoredNumberDisplay : MonoBehaviour
{
	public event System.EventHandler ValueChanged;

	public Image  	Icon;
	public Text 	Text;

	protected Color defaultColor;

	/// <summary>
	/// Used for both icon and text when the value is zero or negative.
	/// </summary>
	protected static readonly Color ZeroColor = new Color(0xE4 / 255f, 0xE9 / 255f, 0xF5 / 255f, 0.3f);
	
    private int value = 0;
    public int Value
    {
    	set
    	{
    		if(this.value != value)
    		{
    			this.value = value;
				if (ValueChanged != null)
					ValueChanged(this, System.EventArgs.Empty);
    		}
    	}

        get
        {
            return value;
        }
    }

	void Awake()
	{
		// Read once, before the first UpdateValue can set Text.color to ZeroColor.
		defaultColor = Text.color;

		ValueChanged += new System.EventHandler(ColoredNumberDisplay_ValueChanged);

		UpdateValue();
	}

	void ColoredNumberDisplay_ValueChanged (object sender, System.EventArgs e)
	{
		UpdateValue();
	}

    protected virtual void UpdateValue()
    {
        Text.text = Value.ToString();
        Color newColor = Value > 0 ? defaultColor : ZeroColor;
        Icon.color = newColor;
        Text.color = newColor;
    }
}
