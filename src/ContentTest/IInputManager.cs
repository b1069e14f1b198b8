using UniRx;
using UnityEngine;

namespace ContentTest
{
	/// <summary>
	/// The tool's keyboard input as streams: a key going down, or going down while modifiers are held
	/// (InputManager).
	/// </summary>
	public interface IInputManager
	{
		IObservable<Unit> KeyDown(KeyCode keyCode);

		IObservable<Unit> CombinationDown(KeyCode keyCode, params KeyModifier[] modifiers);
	}
}
