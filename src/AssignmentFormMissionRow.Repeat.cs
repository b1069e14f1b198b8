/*
 * List row for one mission with a toggle: each click flips Selected, which starts false, and shows
 * either the add or the added button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssignmentFormMissionRow : MonoBehaviour
{
	public Text Title;

	public Button AddButton;

	public Button AddedButton;

	public bool Selected { get; private set; }

	public MissionData Mission { get; private set; }

	public void Initialize(MissionData mission)
	{
		Mission = mission;
		Title.text = mission.Title;
	}

	public void OnButtonClicked()
	{
		Selected = !Selected;
		AddButton.gameObject.SetActive(!Selected);
		AddedButton.gameObject.SetActive(Selected);
	}
}
