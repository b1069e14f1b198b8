using UnityEngine;

/// <summary>
/// Hides the cursor after a period of inactivity. Moving the mouse makes it visible again. 
/// While playing a track, it also becomes visible when the type game mode is played. 
/// </summary>
public class CursorHider : MonoBehaviour
{
	private const float HideTime = 3f; // How long to wait after last mouse movement before disappearing.
	
	private Rect rectangle;
	private Vector3 lastPosition;
	private float noMovementTime;
	

	private void OnEnable()
	{
		// The screen rectangle is captured on enable, so a later resize is not reflected.
		rectangle = new Rect(0, 0, Screen.width, Screen.height);
	}

	private void OnDisable()
	{
		Cursor.visible = true; // Don't want it hidden on e.g. the main menu
	}

	void Update()
	{
		// Without a mouse, cursor visibility is left untouched.
		if (!Input.mousePresent)
		{
			return;
		}
		
		Cursor.visible = ShouldShowMouse();
	}

	private bool ShouldShowMouse()
	{
		var mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;

		// Never hide the cursor when it's not during a main game play, for example the main menu page.
		if (mainGameplayController == null ||
			!mainGameplayController.IsPlaying() ||
			MiniGameMain.GameplayGame)
		{
			return true;
		}

		var mousePosition = Input.mousePosition;

		// The cursor is always shown while the pointer is outside the window.
		if (!rectangle.Contains(mousePosition))
		{
			return true;
		}

		// Any movement resets the idle timer, so the cursor hides only after more than 3 s of
		// stillness.
		if (lastPosition != mousePosition)
		{
			lastPosition = mousePosition;
			noMovementTime = 0;
			return true;
		}

		if (noMovementTime > HideTime)
		{
			return false;
		}

		// Time accumulates only while the cursor is shown; once hidden, the timer stops growing.
		noMovementTime += Time.deltaTime;
		return true;
	}
}
