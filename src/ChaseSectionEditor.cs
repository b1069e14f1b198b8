/*
 * Labels a row as a section or a message, shows its title shortened for display, and hands itself
 * to the callback set by Initialize when remove is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class ChaseSectionEditor : MonoBehaviour
{
	private const string SectionText = "Section";
	private const string MessageText = "Message";
	private const int MaxCharactersForTitle = 13;
	[SerializeField]
	private Text sectionText;
	[SerializeField]
	private Text titleText;
	[SerializeField]
	private RectTransform rectTransform;
	private Action<ChaseSectionEditor> callback;
	/// <summary>
	/// Keeps the full title; only the label text is shortened.
	/// </summary>
	private string realTitle;
	public RectTransform RectTransform => rectTransform;
	public void Initialize(string title, Action<ChaseSectionEditor> actionCallback, bool isSection)
	{
		if (isSection)
		{
			sectionText.text = "Section";
		}
		else
		{
			sectionText.text = "Message";
		}
		callback = actionCallback;
		realTitle = title;
		// Titles over 13 characters are cut and get an ellipsis: a 20-character title shows its
		// first 13 characters plus "...".
		int length = Mathf.Min(13, title.Length);
		titleText.text = string.Format((title.Length > 13) ? "{0}..." : "{0}", realTitle.Substring(0, length));
		if (title.Length == 0)
		{
			titleText.gameObject.SetActive(value: false);
		}
	}
	public void OnRemovePressed()
	{
		if (callback != null)
		{
			callback(this);
		}
	}
}
