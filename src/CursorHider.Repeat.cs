using UnityEngine;

// Add this script to the EventSystem to hide the mouse cursor when it isn't moved for a while
public class CursorHider : MonoBehaviour
{
	const float HideTime = 3f;

	Rect rectangle;
	float noMovementTime;
	Vector3 lastPosition;

	void OnEnable()
	{
		// Captured on enable, so a later resolution change is not reflected.
		rectangle = new Rect(0f, 0f, Screen.width, Screen.height);
	}

	void OnDisable()
	{
		Cursor.visible = true;
	}

	void Update()
	{
		if (!Input.mousePresent)
		{
			return;
		}

		Cursor.visible = ShouldShowMouse();
	}

	bool ShouldShowMouse()
	{
		var gc = MainGameplayController.Instance;

		// always show cursor during sparring as we need to control it
		if (gc == null || !gc.IsPlaying() || MiniGameMain.GameplayGame) 
			return true;

		var position = Input.mousePosition;
		// Outside the window the cursor always stays visible.
		if (!rectangle.Contains(position))
			return true;
		if (lastPosition != position)
		{
			lastPosition = position;
			noMovementTime = 0;
			return true;
		}
		// The cursor hides after more than 3 s without a position change. Time stops accumulating
		// once it is hidden, and any move shows it again.
		if (noMovementTime > HideTime) {
			return false;
		}
		noMovementTime += Time.deltaTime;
		return true;
	}
}
