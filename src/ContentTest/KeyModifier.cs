namespace ContentTest
{
	/// <summary>
	/// A modifier key held with another key (InputManager.CombinationDown).
	/// </summary>
	public enum KeyModifier
	{
		Alt,
		CtrlOrCmd,
		Shift
	}
}
