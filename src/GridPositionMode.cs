/// <summary>
/// Grid positioning modes; Invalid is -1, so Normalized starts at zero.
/// </summary>
public enum GridPositionMode
{
	Invalid = -1,

	Normalized,
	OffsetFromBase,
	OffsetFromMiddle,
	OffsetFromTop,
	OffsetFromBestC,
	Absolute,
}
