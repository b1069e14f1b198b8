/*
 * Shows one row in a teacher's student list: the student's header and an icon per instrument. A
 * click opens the student's syllabus, and a context menu is also offered. The menu's entry order
 * must match both the switch in ContextMenuCallback and the order of ContextMenuIcons. Renaming
 * goes through an inline input field, which OnNameEdited hides again.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using SpiceTools;

public class StudentListItem : MonoBehaviour
{
	public StudentInfoHeader InfoHeader;
	public GameObject InstrumentsGroup;
	public Image InstrumentIconPrefab;
	public Sprite[] ContextMenuIcons;
	public InputField NameEditor;

	public Student Profile
	{
		get;
		private set;
	}

	public void Init(Student profile)
	{
		Profile = profile;
		InfoHeader.Initialize(profile);
		
		InitializeInstruments();
	}

	public void OnClicked()
	{
		StudentSyllabusMenuPage.Show(Profile);
	}
	
	public void OnContextButtonClicked()
	{
		var entries = new List<string>() { "Assign homework", "Edit name", "Remove student" };
		// ContextMenuIcons holds one icon per possible entry, with the last one for Add
		// instrument. When that entry is left out, its icon is dropped so icons and entries stay
		// aligned; e.g. 4 icons and every instrument taken give 3 entries and 3 icons.
		var icons = new List<Sprite>(ContextMenuIcons);
		
		var showAddInstrument = Profile.Instruments.Count < TeacherProfileManager.AvailableInstruments.Length;
		if (showAddInstrument)
		{
			entries.Add("Add instrument");
		}
		else
			icons.RemoveAt(icons.Count - 1);
		
		GenericContextPopup.Show(Profile.Name + "'s details", entries.ToArray(), icons.ToArray(), ContextMenuCallback);
	}
	
	void InitializeInstruments()
	{
		// Existing icons are removed first so repeated calls don't duplicate them.
		foreach (Transform child in InstrumentsGroup.transform)
		{
			Destroy(child.gameObject);
		}
		
		foreach (var instrument in Profile.Instruments)
		{
			var icon = InstrumentsGroup.InstantiateAndPrepare(InstrumentIconPrefab);
			icon.sprite = InstrumentIconMap.Instance.GetIcon(instrument);
		}
	}

	void ContextMenuCallback(int? selection)
	{
		// The indices follow the entries built in OnContextButtonClicked; 3 can only be chosen
		// when Add instrument was listed.
		if (selection != null)
		{
			switch (selection.Value)
			{
			case 0:
				AddAssignmentForm.Show(Profile);
				break;
			case 1:
				NameEditor.gameObject.SetActive(true);
				NameEditor.text = Profile.Name;
				break;
			case 2:
				RemoveStudent();
				break;
			case 3:
				StudentInviteForm.Show(Profile);
				break;
			}
		}
	}
	
	void RemoveStudent()
	{
		GenericChoicePopup.Show(
			"Remove student",
			"Are you sure you want to remove this student?",
			new string[] { "Cancel", "Yes" },
			(choice) =>
			{
				// Index 1 is "Yes" in the button array above; Cancel (0) does nothing.
				if (choice == 1)
				{
					TeacherProfileManager.Instance.RemoveStudent(Profile);
				}
			});
	}
	
	public void OnNameEdited()
	{
		NameEditor.gameObject.SetActive(false);
		// An empty name is discarded and the old name stays. The header label changes right away,
		// without waiting for the manager.
		if (!string.IsNullOrEmpty(NameEditor.text))
		{
			TeacherProfileManager.Instance.RenameStudent(Profile, NameEditor.text);
			InfoHeader.NameLabel.text = NameEditor.text;
		}
	}
}
