using System;

/// <summary>
/// The app's key input: the back key (Escape, Android's back button) and any other key press, with
/// the characters it typed.
/// </summary>
public interface IInputManager
{
	event Action BackPressed;

	event Action<string> KeyPressed;

	/// <summary>
	/// Raises BackPressed as the back key would.
	/// </summary>
	void TriggerBack();
}
