/*
 * Skill-level stub whose level and instrument keep their default values.
 */
namespace ContentTest
{
	public class MockGameplayStateAdapter : ISkillLevel
	{
		public int Level { get; private set; }
		public Instrument Instrument { get; private set; }
	}
}
