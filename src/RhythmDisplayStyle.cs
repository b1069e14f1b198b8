/// <summary>
/// Shows rhythm either as a plain value or as a dial.
/// </summary>
public enum RhythmDisplayStyle
{
	Value,
	Dial,
}
