/*
 * Dialog with a title that is opened through a static call, either with a callback or as an
 * observable. ShowInstance accepts only one or two labels, fills the shared choice contents, sets
 * the title, clears the heading and opens the page.
 */
using System;
using UniRx;
using UnityEngine.UI;
using UnityEngine;

public class GenericChoicePopup : GenericChoiceMenuPage<GenericChoicePopup>
{
	[SerializeField] private Text title, heading;
	
	/// <summary>
	/// Show the generic box
	/// </summary>
	/// <param name="message">What the information box should say</param>
	/// <param name="callback">Action to perform when /Back/OK is pressed</param>
	/// <param name="buttonLabels">Text on buttons, in order. Up to two labels accepted.</param>
	public static void Show(string windowTitle, string message, string[] buttonLabels, Action<int?> _callback = null, bool swapButtons = false)
	{
		CreateInstance();
		Instance.ShowInstance(windowTitle, message, buttonLabels, _callback, swapButtons);
	}

	/// <summary>
	/// Each subscription opens the dialog, emits the chosen index, or null on back, and then
	/// completes. Exceptions thrown by Show, such as from an empty label array, go to OnError. The
	/// returned Empty disposable means unsubscribing does not close the dialog.
	/// </summary>
	public static UniRx.IObservable<int?> ShowAsObservable(string windowTitle, string message, string[] buttonLabels, bool swapButtons = false)
	{
		return Observable.Create<int?>(o =>
		                               {
			                               try
			                               {
				                               Show(windowTitle, message, buttonLabels, _ =>
				                                                                        {
					                                                                        o.OnNext(_);
					                                                                        o.OnCompleted();
				                                                                        }, swapButtons);
			                               }
			                               catch (Exception e)
			                               {
				                               o.OnError(e);
			                               }
			                               return UniRx.Disposable.Empty;
		                               });
	}

	private void ShowInstance(string windowTitle, string message, string[] buttonLabels, Action<int?> _callback, bool swapButtons)
	{
		if (buttonLabels.Length == 0 || buttonLabels.Length > 2)
			throw new ArgumentOutOfRangeException("buttonLabels");

		UpdateContents(message, buttonLabels, _callback, swapButtons);
		title.text = windowTitle;
		// The heading is cleared on every show, so text from an earlier use does not remain.
		heading.text = string.Empty;
		
		Open();
	}
}
