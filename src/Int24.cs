using System;

/// <summary>
/// A signed whole number held in 24 bits (-8388608 … 8388607), e.g. a MIDI note number passed to
/// PitchClassEx.GetClosestMidiNotes; it reads back as an int.
/// </summary>
public struct Int24
{
	public const int MinValue = -8388608;
	public const int MaxValue = 8388607;

	readonly int value;

	/// <summary>
	/// Throws OverflowException for a value outside the 24-bit range.
	/// </summary>
	public Int24(int value)
	{
		if (value < MinValue || value > MaxValue)
			throw new OverflowException(value + " does not fit in 24 bits");
		this.value = value;
	}

	public static implicit operator int(Int24 number)
	{
		return number.value;
	}

	public override string ToString()
	{
		return value.ToString();
	}
}
