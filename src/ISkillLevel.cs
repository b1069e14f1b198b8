/// <summary>
/// Pairs an integer skill level with the instrument it applies to.
/// </summary>
public interface ISkillLevel
{
	int Level { get; }
	Instrument Instrument { get; }

}
