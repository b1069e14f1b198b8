using System;
using UnityEngine;

[ExecuteInEditMode]
public abstract class SafeAreaHandler : MonoBehaviour
{
	protected virtual void Awake()
	{
		SetSafeArea(GetSafeArea());
	}

	protected abstract void SetSafeArea(Rect area);

	// Will give in normalized percentages
	private Rect GetSafeArea()
	{
		Rect safeArea = Screen.safeArea;

		// Convert safeArea rectangle from absolute pixels to normalised anchor coordinates
		return new Rect(
			Screen.safeArea.x / Screen.width,
			Screen.safeArea.y / Screen.height,
			Screen.safeArea.width / Screen.width,
			Screen.safeArea.height / Screen.height);
	}
}
