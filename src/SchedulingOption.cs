/// <summary>
/// Pairs an integer value with a display name, both fixed at construction.
/// </summary>
public class SchedulingOption
{
	public SchedulingOption(int value, string name)
	{
		Value = value;
		Name = name;
	}


	public int Value { get; private set; }

	public string Name { get; private set; }

}
