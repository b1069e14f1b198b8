using UnityEngine;
using System;

/// <summary>
/// Choice box with one or two buttons and an optional close button.
/// </summary>
public class GenericChoiceBox : GenericChoiceMenuPage<GenericChoiceBox> 
{
	
	/// <summary>
	/// Show the generic box
	/// </summary>
	/// <param name="message">What the information box should say</param>
	/// <param name="callback">Action to perform when /Back/OK is pressed</param>
	/// <param name="buttonLabels">Text on buttons, in order. Up to two labels accepted.</param>
	public static void Show(string message, string[] buttonLabels, Action<int?> _callback = null, bool hasCloseButton = true)
	{
		CreateInstance();
		Instance.ShowInstance(message, buttonLabels, _callback, hasCloseButton);
	}

	private void ShowInstance(string message, string[] buttonLabels, Action<int?> _callback = null, bool hasCloseButton = true)
	{	
		// Throws before anything is shown unless there are one or two labels.
		if (buttonLabels.Length == 0 || buttonLabels.Length > 2)
			throw new ArgumentOutOfRangeException("buttonLabels");

		// This box never swaps its buttons.
		UpdateContents(message, buttonLabels, _callback, false);
		closeButton.gameObject.SetActive(hasCloseButton);
		
		Open();
	}
}
