/*
 * Shows a button for one song action suggestion, coloured by its action type, and hands that
 * suggestion to the caller's callback when clicked. Initialize must run first, since a click
 * invokes the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SongActionSuggestionButton : YUIAbstractButton {
	// Settings
	[SerializeField]
	private Text label;
	[SerializeField]
	private Image baseImage;

	private SongActionSuggestion actionSuggestion;
	private System.Action<SongActionSuggestion> dispatcherAction;


	public void Initialize(SongActionSuggestion suggestion, System.Action<SongActionSuggestion> buttonAction, bool green = false) {
		// A null or None suggestion hides the button and leaves any earlier suggestion and
		// callback in place.
		var isActive = suggestion != null && suggestion != SongActionSuggestion.None;
		gameObject.SetActive(isActive);

		if (!isActive) {
			return;
		}
		
		actionSuggestion = suggestion;
		dispatcherAction = buttonAction;

		label.text = suggestion.Label;

		var isPractice = suggestion.Type == SongActionType.Practice;
		var isRecord = suggestion.Type == SongActionType.Record || suggestion.Type == SongActionType.StopRecording;
		if (isPractice) {
			SetColor(Colors.Badges.Blue);
		}
		else if(isRecord) {
			SetColor(Colors.Red);
		}
		else {
			// The green flag only matters for types other than practice and recording.
			SetColor(green ? Colors.Green : Colors.Grey6);
		}
	}

	public override void OnPointerClick(PointerEventData eventData) {
		base.OnPointerClick(eventData);
		dispatcherAction.Invoke(actionSuggestion);
	}
}
