using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Search menu page is a simple menu page plus a searchbar (not the actual search logic, just appearance)
/// </summary>
public class SearchMenuPage<T> : SimpleMenuPage<T>
	where T : SearchMenuPage<T>
{
	public NativeEditBox InputField;
	public SearchButtonAnimator SearchButtonAnimator;
	public ButtonHighlighter SearchButtonHighlight;

	protected override void Open()
	{
		base.Open();
		SearchButtonAnimator.Show();
		// Focus is given FadeInDuration seconds after opening. The coroutine is dropped if the
		// object is deactivated first.
		StartCoroutine(DelayedLoad());
	}

	protected virtual IEnumerator DelayedLoad()
	{
		yield return new WaitForSeconds(FadeInDuration);
		InputField.SetFocus(true);
	}

	protected override void Close()
	{
		base.Close();
		SearchButtonAnimator.Hide();
	}

	/// <summary>
	/// Called directly from OnClick on button
	/// </summary>
	public void OnSearchPressed()
	{
		// An empty query keeps focus in the field instead of ending the edit.
		if (string.IsNullOrEmpty(InputField.text))
		{
			InputField.SetFocus(true);
		}
		else
		{
			OnSearchEndEdit();
		}
	}

	public virtual void OnSearchEndEdit()
	{
		InputField.SetFocus(false);
		// The button stays highlighted while a query is entered.
		SearchButtonHighlight.Highlight(!string.IsNullOrEmpty(InputField.text));
	}
}
