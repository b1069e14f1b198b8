/// <summary>
/// Holds one summary metric, set once in the constructor: whether it shows as a value or dial, its
/// label, and its boxed value.
/// </summary>
public class DLSummaryMetricData
{
    public DLSummaryMetricData(DLSummaryMetricType type, string name, object value)
    {
        Type = type;
        Name = name;
        Value = value;
    }

    public DLSummaryMetricType Type { get; private set; }
    public string Name { get; private set; }
    public object Value { get; private set; }
}
