/*
 * Base for summary widgets that each show one labelled value through Populate.
 */
using UnityEngine;

public abstract class DLSummaryMetricDisplay : MonoBehaviour
{
	public abstract void Populate(string label, object value);
}
