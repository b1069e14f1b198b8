/*
 * Turns Unity keyboard polling into UniRx streams. Each method returns an observable that checks
 * Input every frame and emits a Unit on frames where the condition holds.
 */
using UniRx;
using UnityEngine;

namespace ContentTest
{
	public class InputManager : IInputManager
	{
		public IObservable<Unit> KeyDown(KeyCode keyCode) {
			return Observable.EveryUpdate().Where(_ => Input.GetKeyDown(keyCode)).AsUnitObservable();
		}

		public IObservable<Unit> KeyUp(KeyCode keyCode) {
			return Observable.EveryUpdate().Where(_ => Input.GetKeyUp(keyCode)).AsUnitObservable();
		}

		/// <summary>
		/// Emits on every frame the key stays down, not once per press.
		/// </summary>
		public IObservable<Unit> KeyHeld(KeyCode keyCode) {
			return Observable.EveryUpdate().Where(_ => Input.GetKey(keyCode)).AsUnitObservable();
		}

		/// <summary>
		/// Fires when the key goes down in a frame where all the given modifiers are held. The
		/// modifier check runs only after the key-down test passes.
		/// </summary>
		public IObservable<Unit> CombinationDown(KeyCode keyCode, params KeyModifier[] modifiers) {
			return Observable.EveryUpdate()
			                 .Where(_ => Input.GetKeyDown(keyCode))
			                 .Where(_ => IsKeyCombinationHeld(modifiers))
			                 .AsUnitObservable();
		}

		private bool IsKeyCombinationHeld(KeyModifier[] modifiers) {
			// This check runs inside the update stream, so a null or empty modifier list throws on
			// the first matching key press, not when CombinationDown is called.
			if (modifiers == null || (modifiers?.Length ?? 0) <= 0)
				throw new System.ArgumentException("modifiers array null or empty");

			// Starting true and AND-ing means every listed modifier must be held; for Alt, any of
			// AltGr, right Alt or left Alt counts.
			var isHeld = true;
			foreach (var modifier in modifiers)
			{
				switch (modifier)
				{
					case KeyModifier.Alt:
						isHeld &= Input.GetKey(KeyCode.AltGr) || Input.GetKey(KeyCode.RightAlt) ||
						                   Input.GetKey(KeyCode.LeftAlt);
						break;
					case KeyModifier.CtrlOrCmd:
						// On macOS standalone Command counts as the modifier, elsewhere Control.
						if (PlatformDefines.StandaloneOSX)
							isHeld &= Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
						else
							isHeld &= Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
						break;
					case KeyModifier.Shift:
						isHeld &= Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
						break;
					default:
						throw new System.ArgumentOutOfRangeException(modifier.ToString());
				}
			}

			return isHeld;
		}
	}
}
