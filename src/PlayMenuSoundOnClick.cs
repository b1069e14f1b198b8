/*
 * Plays the chosen menu sound each time the Button on the same object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayMenuSoundOnClick : MonoBehaviour
{
	public MenuSounds.Sound soundId;

	Button button;

	void Awake()
	{
		button = GetComponent<Button>();
	}

	void OnEnable()
	{
		if (button != null)
		{
			// Removing the listener first stops repeated enables from adding it twice.
			button.onClick.RemoveListener(OnClick);
			button.onClick.AddListener(OnClick);
		}
	}

	void OnClick()
	{
		MenuSounds.Play(soundId);
	}
}
