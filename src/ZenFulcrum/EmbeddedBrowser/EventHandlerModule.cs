/*
 * Each update, polls the browser's UI handler and forwards pointer and keyboard input to the
 * native browser through InternalHooks calls keyed by browserId. PopulateEvents drives it: it
 * calls InputUpdate first, then sends mouse input, then keyboard focus changes and key events.
 * Mouse position, held buttons and click history persist between calls, so only changes are sent.
 */
using System.Collections.Generic;
using UnityEngine;
using Event = UnityEngine.Event;
using EventType = UnityEngine.EventType;

namespace ZenFulcrum.EmbeddedBrowser {
	/**
	 * Handles events for what to send events to the browser.
	 *
	 * Methods are called automatically, generally as part of the core Browser MonoBehaviour.
	 */
	class EventHandlerModule {
		readonly Browser browser; //parent

		bool keyboardFocus = false; //currently focused?
		bool mouseWasFocused = false; //did the mouse have focus on the last update?
		MouseButton mouseFocus = MouseButton.None; //what mouse buttons are we currently tracking?
		Vector2 lastMouseMove; //last position the mouse was sent to the browser
		readonly MouseClick clickState = new MouseClick();

		public EventHandlerModule(Browser browser) {
			this.browser = browser;
		}


		public void PopulateEvents() {
			browser.UIHandler.InputUpdate();

			// Also runs once more on the pass after the mouse loses focus, so changes seen then
			// are still forwarded.
			if (browser.UIHandler.MouseHasFocus || mouseWasFocused) {
				PopulateMouse();
			}
			mouseWasFocused = browser.UIHandler.MouseHasFocus;

			#region Keyboard stuff

			if (browser.UIHandler.KeyboardHasFocus) {
				// Focus is sent only on transitions; the assignment inside the call updates the
				// field.
				if (!keyboardFocus) {
					//window gained focus
					InternalHooks.zfb_setFocused(browser.browserId, keyboardFocus = true);
				}

				PopulateKeyboard();
			} else {
				if (keyboardFocus) {
					//window lost focus
					InternalHooks.zfb_setFocused(browser.browserId, keyboardFocus = false);
				}
			}

			#endregion
		}

		#region Mouse pointer stuff
		private void PopulateMouse() {
			IBrowserUI settings = browser.UIHandler;
			Vector2 mousePosV = settings.MousePosition;
			MouseButton mouseButton = settings.MouseButtons;
			Vector2 scroll = settings.MouseScroll;

			if (mousePosV != lastMouseMove) {
				// Y is inverted before sending, e.g. 0.25 becomes 0.75.
				InternalHooks.zfb_mouseMove(browser.browserId, mousePosV.x, 1f - mousePosV.y);
			}

			if (scroll.sqrMagnitude != 0) {
				// The cast applies to the axis before multiplying, so a scroll of 0.5 sends 0 and
				// 2.7 sends 2 times scrollSpeed.
				InternalHooks.zfb_mouseScroll(browser.browserId,
					(int) scroll.x * settings.InputSettings.scrollSpeed,
					(int) scroll.y * settings.InputSettings.scrollSpeed
				);
			}


			bool acted;
			bool pressedL, pressedM, pressedR;

			// Compares bit 0 of the previous and current button masks; acted is true only when it
			// changed, e.g. previous 0 and now 1 is a press.
			acted = (int) mouseFocus % 2 != (int) mouseButton % 2;
			pressedL = (mouseButton & MouseButton.Left) == MouseButton.Left;
			if (acted) {
				if (pressedL) {
					clickState.Click(mousePosV, settings, browser.Size);
				}

				// A release sends a count of 0; a press sends the multi-click count.
				InternalHooks.zfb_mouseButton(browser.browserId, InternalHooks.MouseButtonType.MBT_LEFT, pressedL, pressedL ? clickState.repeatCount : 0);
			}
			// Same change test on bit 1 of the masks.
			acted = (int) mouseFocus / 2 % 2 != (int) mouseButton / 2 % 2;
			pressedM = (mouseButton & MouseButton.Middle) == MouseButton.Middle;
			if (acted) {
				InternalHooks.zfb_mouseButton(browser.browserId, InternalHooks.MouseButtonType.MBT_MIDDLE, pressedM, 1);
			}

			// Same change test on bit 2 of the masks.
			acted = (int) mouseFocus / 4 % 2 != (int) mouseButton / 4 % 2;
			pressedR = (mouseButton & MouseButton.Right) == MouseButton.Right;
			if (acted) {
				InternalHooks.zfb_mouseButton(browser.browserId, InternalHooks.MouseButtonType.MBT_RIGHT, pressedR, 1);
			}

			lastMouseMove = mousePosV;
			mouseFocus = mouseButton;
		}
		#endregion

		private void PopulateKeyboard() {
			List<Event> events = browser.UIHandler.KeyEvents;
			if (events.Count == 0) return;

			foreach (Event kEvent in events) {
				int eventFlags = QuickEnum.GetModifiers(kEvent);

				// Newline is sent as a carriage return.
				if (kEvent.character == '\n') kEvent.character = '\r';

				// KeyDown with a character goes as a character event; anything else goes as a key
				// event with its down flag.
				if (kEvent.character != 0 && kEvent.type == EventType.KeyDown) {
					InternalHooks.zfb_characterEvent(browser.browserId, kEvent.character, eventFlags);
				} else {
					InternalHooks.zfb_keyEvent(browser.browserId, kEvent.type == EventType.KeyDown, eventFlags);
				}
			}
		}


		class MouseClick {
			public float lastPressTime;
			public int repeatCount;
			public Vector3 lastPosition;

			public void Click(Vector3 pressPos, IBrowserUI settings, Vector2 browserSize) {
				float now = Time.realtimeSinceStartup;
				// A press slower than multiclickSpeed starts a new count.
				if (now - lastPressTime > settings.InputSettings.multiclickSpeed) repeatCount = 0;
				if (repeatCount > 0) {
					//check that we didn't move too far away
					var rep = Vector2.Scale(pressPos, browserSize);
					var last = Vector2.Scale(lastPosition, browserSize);
					// Distance is in browser pixels: positions 0.50 and 0.51 across a 1000-wide
					// browser are 10 apart.
					if (Vector2.Distance(rep, last) > settings.InputSettings.multiclickTolerance) repeatCount = 0;
				}

				++repeatCount;

				lastPressTime = now;
				lastPosition = pressPos;
			}
		}
	}
}
