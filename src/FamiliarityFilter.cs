/// <summary>
/// Three familiarity filters: warm-up, learn and explore.
/// </summary>
public enum FamiliarityFilter
{
	WarmUp,
	Learn,
	Explore
}
