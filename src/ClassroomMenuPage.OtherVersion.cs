/*
 * Menu page listing the teacher's students, one row per profile, sorted by name and filtered by
 * the text field. Opening builds rows from the cached profiles, subscribes to the profile
 * manager's events and requests a fetch; later events rebuild the whole list or patch one row.
 * Closing removes the same handlers. Every rebuild or patch ends with a sort, then a filter pass
 * that also sets the empty-state label.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Robin.Networking.Requests;

using UnityEngine;

using UnityEngine.UI;



public class ClassroomMenuPage : SimpleMenuPage<ClassroomMenuPage>

{

	public StudentListItem StudentListItemPrefab;

	public GameObject StudentList;



	public InputField Filter;

	public Text NoStudentsLabel;



	/// <summary>
	/// Rows currently shown; emptied and refilled on each full rebuild, and appended to when a
	/// single unknown student arrives.
	/// </summary>
	private List <StudentListItem> studentItems = new List<StudentListItem>();



	protected override void Open()

	{

		base.Open();



		UpdateStudentList();



		TeacherProfileManager.Instance.OnProfileUpdated += UpdateStudentList;

		TeacherProfileManager.Instance.OnStudentsFetched += UpdateStudentList;

		TeacherProfileManager.Instance.OnStudentProfileUpdated += UpdateSingleStudent;



		// Requested after subscribing, so a fetched event raised by it reaches UpdateStudentList.
		TeacherProfileManager.Instance.GetStudents(true);

	}



	protected override void Close()

	{

		TeacherProfileManager.Instance.OnProfileUpdated -= UpdateStudentList;

		TeacherProfileManager.Instance.OnStudentsFetched -= UpdateStudentList;

		TeacherProfileManager.Instance.OnStudentProfileUpdated -= UpdateSingleStudent;



		base.Close();

	}



	private void UpdateStudentList()

	{

		Clear();

		

		if (TeacherProfileManager.Instance.StudentProfiles == null)

		{

			return;

		}

		

		foreach (TeacherDb.Student profile in TeacherProfileManager.Instance.StudentProfiles.Values)

		{

			StudentListItem listItem = StudentList.InstantiateAndPrepare <StudentListItem> (StudentListItemPrefab, true);

			listItem.Init(profile);



			studentItems.Add(listItem);

		}



		SortStudents();

		ApplyFilter();

	}



	private void UpdateSingleStudent(TeacherDb.Student profile)

	{

		// Matches on UserId; an unknown student gets a new row instead of being dropped.
		StudentListItem listItem = studentItems.Find(candidate => candidate.Profile.UserId == profile.UserId);

		if (listItem == null)

		{

			listItem = StudentList.InstantiateAndPrepare <StudentListItem> (StudentListItemPrefab, true);

			studentItems.Add(listItem);

		}



		listItem.Init(profile);



		SortStudents();

		ApplyFilter();

	}



	private void Clear()

	{

		// Destroys every child of the container, not only tracked rows; Unity defers the
		// destruction to the end of the frame.
		foreach (Transform child in StudentList.transform)

		{

			Destroy(child.gameObject);

		}



		studentItems.Clear();

	}



	private void SortStudents()

	{

		// OrderBy is stable, so equal names keep their list order; moving each row to last sibling
		// in turn leaves the hierarchy sorted.
		var sortedByName = studentItems.OrderBy(item => item.Profile.Name);

		foreach (StudentListItem item in sortedByName)

		{

			item.transform.SetAsLastSibling();

		}

	}



	public void ApplyFilter()

	{

		string filter = Filter.text;



		bool hasMatchingStudents = false;

		foreach (StudentListItem studentItem in studentItems)

		{

			// Case-insensitive substring match; an empty filter matches every student.
			bool matches = studentItem.Profile.Name.ToLower().Contains(filter.ToLower());

			studentItem.gameObject.SetActive(matches);



			if (matches)

			{

				hasMatchingStudents = true;

			}

		}



		NoStudentsLabel.gameObject.SetActive(!hasMatchingStudents);



		if (studentItems.Count == 0)

		{

			NoStudentsLabel.text = "You do not have any students.";

		}

		else if (!hasMatchingStudents)

		{

			NoStudentsLabel.text = "No student with the name: " + filter;

		}

	}



	public void OnAddStudentClicked()

	{

		StudentInviteMenuPage.Show();

	}



	public void OnStarAssignmentClicked()

	{

		MassAssignmentForm.ShowStars();

	}

}
