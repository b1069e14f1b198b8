/*
 * Base view for one summary metric; each subclass fills itself from a label and a boxed value.
 */
using UnityEngine;

public abstract class DLSummaryMetricDisplay : MonoBehaviour
{
    public abstract void Populate(string name, object value);
}
