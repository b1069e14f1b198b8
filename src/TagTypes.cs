/// <summary>
/// Content tags shown on a song row: played with a capo, in an alternative tuning, or Premium Plus content.
/// </summary>
public enum TagTypes
{
	Capo,
	Alt,
	PremiumPlus
}
