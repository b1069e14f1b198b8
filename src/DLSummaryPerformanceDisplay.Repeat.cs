/*
 * Builds one row of metric widgets inside its own RectTransform. For each metric it picks the
 * value or dial prefab that matches the metric's type, then passes along the metric's name and
 * value.
 */
using System;
using UnityEngine;

public class DLSummaryPerformanceDisplay : MonoBehaviour
{
	public DLSummaryValueMetricDisplay ValueMetricPrefab;
	public DLSummaryDialMetricDisplay DialMetricPrefab;

	public void Populate(params PerformanceMetric[] metrics)
	{
		var wrapper = GetComponent<RectTransform>();

		foreach (var metric in metrics)
		{
			ObjectEx.InstantiateUGUI(wrapper, GetMetricPrefab(metric.Type)).Populate(metric.Name, metric.Value);
		}
	}

	private DLSummaryMetricDisplay GetMetricPrefab(PerformanceMetricType type)
	{
		switch (type)
		{
			case PerformanceMetricType.Value:
				return ValueMetricPrefab;
			case PerformanceMetricType.Dial:
				return DialMetricPrefab;
			default:
				// Any type other than Value or Dial throws here, so a new metric type needs its
				// own prefab field and case.
				throw new NotImplementedException("[DLSummaryPerformanceDisplay] The metric you're trying to initialize is not implemented.");
		}
	}
}
