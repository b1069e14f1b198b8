/*
 * One mission row: Initialize stores the mission and shows its title, and each click toggles
 * Selected and swaps which of the Add and Added buttons is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssignmentFormMissionRow : MonoBehaviour
{
	public Text Title;
	public Button AddButton;
	public Button AddedButton;

	public bool Selected { get; private set; }
	public MissionResult Mission { get; private set; }
	
	public void Initialize(MissionResult mission)
	{
		Mission = mission;
		Title.text = mission.Title;
	}

	public void OnButtonClicked()
	{
		this.Selected = !this.Selected;
		
		AddButton.gameObject.SetActive(!this.Selected);
		AddedButton.gameObject.SetActive(this.Selected);
	}
}
