/// <summary>
/// Scheduling option with a value and name, plus a fixed premium flag.
/// </summary>
public class DLExtent : SchedulingOption
{
	public DLExtent(int value, string name, bool premium) : base(value, name)
	{
		this.Premium = premium;
	}

	public bool Premium { get; private set; }
}
