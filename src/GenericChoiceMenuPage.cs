/*
 * Base page for one- or two-button choice dialogs. UpdateContents sets the message, stores the
 * callback and labels the buttons, and hides the second button when there is one label. A button
 * click closes the page and passes the button index to the callback. Back passes null.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class GenericChoiceMenuPage<T> : InterpolatedMenuPage<T> where T : GenericChoiceMenuPage<T>
{
	[SerializeField] protected Button closeButton;
	[SerializeField] protected Text messageText;
	public GenericChoiceButton[] ChoiceButtons;

	protected Action<int?> callback;

	public void OnButtonClicked(int buttonNumber)
	{
		// Clicks while the page is hidden are dropped, so the callback fires at most once per
		// opening.
		if (!Visible.Value) return;
		
		Close();

		if(callback != null)
		{
			callback(buttonNumber);
		}
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		if(callback != null)
		{
			callback(null);
		}
	}

	protected void UpdateContents(string message, string[] buttonLabels, Action<int?> _callback, bool swapButtons)
	{
		messageText.text = message;
		callback = _callback;
		for (int i = 0; i < buttonLabels.Length; i++)
		{
			ChoiceButtons[i].Text.text = buttonLabels[i];
		}
		UpdateButtons(buttonLabels, swapButtons);
	}

	private void UpdateButtons(string[] buttonLabels, bool swapButtons)
	{
		// ChoiceButtons needs at least two entries, because index 1 is used even when there is
		// only one label.
		ChoiceButtons[1].gameObject.SetActive((buttonLabels.Length > 1));
		for (int i = 0; i < buttonLabels.Length; i++)
		{
			ChoiceButtons[i].Text.text = buttonLabels[i];
		}

		if (swapButtons)
		{
			SwapButtons();
		}
	}
	
	private void SwapButtons()
	{
		if (ChoiceButtons.Length < 2)
		{
			return;
		}

		// The last button becomes the first child of its parent.
		ChoiceButtons[ChoiceButtons.Length - 1].GetComponent<RectTransform>().SetSiblingIndex(0);
	}
}
