/// <summary>
/// The stages of a daily lesson, in lesson order.
/// </summary>
public enum StageKey
{
	WarmUp,
	Learn,
	Explore,
	NewContent
}
