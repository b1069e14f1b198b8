/*
 * Shows a named metric as a text label and a dial; the value must be a boxed float, since unboxing
 * any other type throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryDialMetricDisplay : DLSummaryMetricDisplay
{
    public Text Label;
    public GenericMetricDial Dial;

    public override void Populate(string name, object value)
    {
        Label.text = name;
        Dial.SetValue01((float)value, false);
    }
}
