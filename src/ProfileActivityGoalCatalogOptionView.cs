/*
 * A selectable option button that shows one goal target for an activity type, scaled and with a
 * unit suffix. Clicking raises a static event shared by every option instance. Each live instance
 * subscribed to that event in Awake, so on a click every option re-checks its own key and type,
 * and only the matching one turns green while the rest revert to white.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProfileActivityGoalCatalogOptionView : YUIAbstractButton {
	#region Serialized Variables
	[SerializeField]
	private Text label;
	[SerializeField]
	private Image selectionFrame;
	#endregion
	#region Properties
	private int key;
	private ActivityType type;
	#endregion
	#region Events
	/// <summary>
	/// Static, so one click reaches every option instance and every section view subscribed to it.
	/// </summary>
	public static event OptionSelectedHandler OptionSelected;
	public delegate void OptionSelectedHandler(int optionKey, ActivityType activityType);
	#endregion
	#region Public Methods
	public void Initialize(int optionKey, int targetValue, ActivityType activityType, bool isSelected = false) {
		key = optionKey;
		type = activityType;
		label.text = ActivityDataExtensions.ScaleActivity(activityType, targetValue) + ActivityDataExtensions.GetUnitSuffix(activityType);
		DisplayAsSelected(isSelected);
	}

	public override void OnPointerClick(PointerEventData eventData) {
		base.OnPointerClick(eventData);
		// This also fires the clicked option's own handler, which is what marks it selected.
		OptionSelected.Invoke(key, type);
	}
	#endregion
	#region Utilities
	protected override void Awake() {
		base.Awake();
		OptionSelected += OnOptionSelected;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		OptionSelected -= OnOptionSelected;
	}

	private void DisplayAsSelected(bool isSelected) {
		label.color = isSelected ? Colors.Green : Colors.White;
		selectionFrame.color = isSelected ? Colors.Green : Colors.Clear;
	}

	private void OnOptionSelected(int optionKey, ActivityType activityType) {
		// Both key and type must match, so an option with the same key under another activity type
		// stays deselected.
		DisplayAsSelected(optionKey == key && activityType == type);
	}
	#endregion
}
