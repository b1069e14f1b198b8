/// <summary>
/// Immutable type, name and value of one summary metric; the type picks its widget.
/// </summary>
public class PerformanceMetric
{
	public PerformanceMetric(PerformanceMetricType type, string name, object value)
	{
		Type = type;
		Name = name;
		Value = value;
	}

	public PerformanceMetricType Type { get; private set; }

	public string Name { get; private set; }

	public object Value { get; private set; }
}
