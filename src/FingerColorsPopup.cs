/*
 * Pauses gameplay when the finger colors popup opens and undoes this on close, resuming only if
 * play was running beforehand. While it is open, it also turns off the NGUI camera, disables
 * keyboard handling, and hides the gameplay video.
 */
using UnityEngine;
using UnityEngine.UI;

public class FingerColorsPopup : SimpleMenuPage<FingerColorsPopup>
{
	/// <summary>
	/// Found lazily among the children of the PrivarenInitializer singleton by both enable and
	/// disable calls; if none is found, nothing is toggled.
	/// </summary>
	KeyboardInputHandler keyboardInputHandler;

	MainGameplayController mainGameplayController;
	
	bool wasPaused = false;

	protected override void Open()
	{
		base.Open();

		if( mainGameplayController == null)
			mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;

		// Records the state at open so Close calls Play only when the game was playing, leaving a
		// game paused by the user still paused.
		wasPaused = !mainGameplayController.IsPlaying();
		if (!wasPaused) { mainGameplayController.Pause(false); }

		PrivarenMenuManager.EnableNGUICamera(false);

		// Disable keyboard input handler to not to process keyboard input while in this menu
		DisableKeyboardInput();

		// If gameplay is on, hide the video:
		if (mainGameplayController.InMainGamePlay)
		{
			mainGameplayController.ShowVideoIfPresent(false);
		}
	}


	protected override void Close()
	{
		base.Close();

		// Fetched again if still null, so Close does not depend on Open having stored the
		// controller.
		if( mainGameplayController == null)
			mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;

		if (!wasPaused) { mainGameplayController.Play(); }

		PrivarenMenuManager.EnableNGUICamera(true);

		// Enable keyboard input
		EnableKeyboardInput();

		// Show the video if gameplay is on:
		if (mainGameplayController.InMainGamePlay)
		{
			// Mirrors Open, which hid the video only while in main gameplay.
			mainGameplayController.ShowVideoIfPresent(true);
		}
	}

	public void EnableKeyboardInput()
	{
		if (keyboardInputHandler == null)
		{
			keyboardInputHandler = (KeyboardInputHandler)SingletonBehaviour<PrivarenInitializer>.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
		}
		if (keyboardInputHandler != null)
		{
			keyboardInputHandler.enabled = true;
		}
	}
	
	public void DisableKeyboardInput()
	{
		if (keyboardInputHandler == null)
		{
			keyboardInputHandler = (KeyboardInputHandler)SingletonBehaviour<PrivarenInitializer>.Instance.GetComponentInChildren(typeof(KeyboardInputHandler));
		}
		if (keyboardInputHandler != null)
		{
			keyboardInputHandler.enabled = false;
		}
	}
}
