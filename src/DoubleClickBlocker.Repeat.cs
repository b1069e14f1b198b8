using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle multiple click when wait all of it to finish with a delay.
/// </summary>
public class DoubleClickBlocker : MonoBehaviour
{
	const int delay = 30;
	Button button;
	Collider buttonCollider;
	/// <summary>
	/// -1 means idle, with no countdown running.
	/// </summary>
	int framesToWait = -1;
	void Awake()
	{
		button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(() => StartWaiting());
		}
	}

	/// <summary>
	/// Resets the countdown so a disabled object comes back with its button usable.
	/// </summary>
	void OnDisable()
	{
		EnableButton(true);
		framesToWait = -1;
	}

	void Update()
	{
		// After a click the button comes back on the 31st Update. The counter then drops to -1 and
		// stops.
		if (framesToWait == 0)
		{
			EnableButton(true);
		}

		if (framesToWait >= 0)
		{
			framesToWait--;
		}
	}
	
	/// <summary>
	/// Listener trigger for NGUI development.
	/// </summary>
	void OnClick()
	{
		if (buttonCollider == null)
		{
			// The collider is looked up only on this path, so a Button-only setup never touches
			// it.
			buttonCollider = GetComponent<Collider>();
		}
		StartWaiting();
	}

	/// <summary>
	/// Starts the waiting.
	/// </summary>
	void StartWaiting()
	{
		EnableButton(false);
		framesToWait = delay;
	}

	void EnableButton(bool enable)
	{
		if (button != null)
		{
			button.interactable = enable;
		}
		if (buttonCollider != null)
		{
			buttonCollider.enabled = enable;
		}
	}
}
