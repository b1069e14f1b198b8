/*
 * Shows a note's JSON text and, on remove, passes its parent section and itself to the callback
 * set by Initialize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class ChaseEditorNote : MonoBehaviour
{
	[SerializeField]
	private Text noteText;
	private Action<ChaseSectionEditor, ChaseEditorNote> callback;
	private ChaseSectionEditor sectionContainer;
	public void Initialize(string jsonString, ChaseSectionEditor parentSection, Action<ChaseSectionEditor, ChaseEditorNote> actionCallback)
	{
		callback = actionCallback;
		sectionContainer = parentSection;
		jsonString = jsonString.Replace("Offset", string.Empty);
		// Only the first comma becomes a line break: "a,b,c" shows as "a" then "b,c".
		jsonString = string.Join("\n", jsonString.Split(new char[1]
		{
			','
		}, 2));
		noteText.text = jsonString;
	}
	public void OnRemovePressed()
	{
		if (callback != null)
		{
			callback(sectionContainer, this);
		}
	}
}
