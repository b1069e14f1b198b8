/// <summary>
/// The player's skill level as chosen in onboarding; Unknown until the player picks one.
/// </summary>
public enum SkillLevel
{
	Unknown,
	Newbie,
	Beginner,
	Intermediate,
	Advanced
}
