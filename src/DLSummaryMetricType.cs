/// <summary>
/// How a daily lesson summary metric is shown: as a plain value or as a dial (a fraction 0..1).
/// </summary>
public enum DLSummaryMetricType
{
	Value,
	Dial
}
