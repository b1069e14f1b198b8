/// <summary>
/// Offset mode with a single value, offsetting from the best C.
/// </summary>
public enum GridOffsetMode
{
	OffsetFromBestC
}
