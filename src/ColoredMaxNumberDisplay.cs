/// <summary>
/// Shows a count as "value/max" by appending MaxValue to the text the base class writes. A maximum
/// of zero or less shows only the value, and changing MaxValue redraws at once.
/// </summary>
public class ColoredMaxNumberDisplay : ColoredNumberDisplay
{
    private int maxValue;

    public int MaxValue
    {
        get
        {
            return maxValue;
        }
        set
        {
            if (maxValue != value)
            {
                maxValue = value;
                UpdateValue();
            }
        }
    }

    protected override void UpdateValue()
    {
        base.UpdateValue();
        if (MaxValue > 0)
        {
            Text.text = Text.text + "/" + MaxValue;
        }
    }
}
