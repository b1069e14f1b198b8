/// <summary>
/// How a lesson summary shows a metric: as a plain value or as a dial.
/// </summary>
public enum PerformanceMetricType
{
    Value,
    Dial,
}
