/*
 * Builds one row of metric views. For each metric in the given order it picks the value or dial
 * prefab by the metric's type. It instantiates that prefab under this object's RectTransform and
 * passes the metric's name and value on. Passing no metrics leaves the row empty.
 */
using System;
using UnityEngine;

public class DLSummaryPerformanceDisplay : MonoBehaviour
{
    public DLSummaryValueMetricDisplay ValueMetricPrefab;
    public DLSummaryDialMetricDisplay DialMetricPrefab;

    public void Populate(params DLSummaryMetricData[] metrics)
    {
        RectTransform content = GetComponent<RectTransform>();
        foreach (DLSummaryMetricData metricData in metrics)
        {
            content.InstantiateAndPrepare(GetMetricPrefab(metricData.Type))
                .Populate(metricData.Name, metricData.Value);
        }
    }

    /// <summary>
    /// Maps a metric type to its prefab. Any type other than Value or Dial throws
    /// NotImplementedException, so a new type needs both a case and a prefab field here.
    /// </summary>
    private DLSummaryMetricDisplay GetMetricPrefab(DLSummaryMetricType type)
    {
        switch (type)
        {
            case DLSummaryMetricType.Value:
                return ValueMetricPrefab;
            case DLSummaryMetricType.Dial:
                return DialMetricPrefab;
            default:
                throw new NotImplementedException("[DLSummaryPerformanceDisplay] The metric you're trying to initialize is not implemented.");
        }
    }
}
