/*
 * Shows any boxed value as text through its ToString; a null value throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryValueMetricDisplay : DLSummaryMetricDisplay
{
	public Text Value;
	public Text Label;

	public override void Populate(string label, object value)
	{
		Value.text = value.ToString();
		Label.text = label;
	}
}
