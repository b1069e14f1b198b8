/*
 * Shows a metric as a label plus its value's ToString text; a null value throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryValueMetricDisplay : DLSummaryMetricDisplay
{
    public Text Value;
    public Text Label;

    public override void Populate(string name, object value)
    {
        Value.text = value.ToString();
        Label.text = name;
    }
}
