/*
 * Sets a label and a dial; the value must be a boxed float, or the cast throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryDialMetricDisplay : DLSummaryMetricDisplay
{
	public Text Label;
	public GenericMetricDial Dial;

	public override void Populate(string label, object value)
	{
		Label.text = label;
		Dial.Value = (float)value;
	}
}
