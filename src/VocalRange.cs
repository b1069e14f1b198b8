/// <summary>
/// Vocal ranges numbered from 1 for low up to 3 for high.
/// </summary>
public enum VocalRange
{
	Low = 1,
	Middle = 2,
	High = 3
}
