/*
 * Builds one catalog section for a goal activity type: a heading icon, one option button per
 * catalog entry and a separator line. Initialize spawns the options and marks the one matching the
 * current selection. The section listens to the same static option event as the buttons, so its
 * heading turns green whenever any option of its type is clicked and turns white when another
 * type's option is clicked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ProfileActivityGoalCatalogSectionView : MonoBehaviour {
	#region Serialized Variables
	[SerializeField]
	private Image headingIcon;
	[SerializeField]
	private Image separationLine;
	[SerializeField]
	private ProfileActivityGoalCatalogOptionView optionPrefab;
	#endregion
	#region Properties
	private ActivityData.BaseGoalActivity goalModel;
	#endregion
	#region Public Methods
	/// <summary>
	/// selectedOption holds the selected activity type in Item1 and the selected option key in
	/// Item2.
	/// </summary>
	public void Initialize(ActivityData.BaseGoalActivity goal, Tuple<ActivityType, int> selectedOption, bool isLast = false) {
		goalModel = goal;
		headingIcon.sprite =
			ProfileActivityView.Instance.GetActivityIcon(goal.Type);
		bool isSelectedType = goal.Type == selectedOption.Item1;
		// Options are ordered by target value ascending, not by key; entries {1: 500, 2: 200}
		// produce option 2 first, then option 1.
		var target = goal.TargetCatalog.OrderBy(pair => pair.Value).ToList();
		foreach (var item in target) {
			// A key match alone is not enough, because keys are compared only within the selected
			// type.
			bool isSelected = isSelectedType && item.Key == selectedOption.Item2;
			InstantiateExtensions.InstantiateAndPrepare(this, optionPrefab).Initialize(
				item.Key,
				item.Value,
				goal.Type,
				isSelected);
		}

		// The last section hides its separator so none trails the list.
		separationLine.gameObject.SetActive(!isLast);
		DisplayAsSelected(isSelectedType);
	}
	#endregion
	#region Utilities
	private void Awake() {
		ProfileActivityGoalCatalogOptionView.OptionSelected +=
			OnOptionSelected;
	}

	private void OnDestroy() {
		ProfileActivityGoalCatalogOptionView.OptionSelected -=
			OnOptionSelected;
	}

	private void OnOptionSelected(
		int optionKey,
		ActivityType activityType) {

		// Only the type matters here; the section is green if any of its options is the selected
		// one.
		DisplayAsSelected(activityType == goalModel.Type);
	}

	private void DisplayAsSelected(bool isSelected) {
		headingIcon.color = isSelected ? Colors.Green : Colors.White;
	}
	#endregion
}
