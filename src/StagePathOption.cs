/// <summary>
/// Same value and name pair as its base, under a distinct type.
/// </summary>
public class StagePathOption : SchedulingOption
{
	public StagePathOption(int value, string name) : base(value, name) { }
}
