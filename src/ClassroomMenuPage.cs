/*
 * Lists students as list items kept sorted by name and filtered by the search field.
 * StudentManager events drive the updates: profile or fetch events rebuild the whole list, and a
 * single-student event updates or adds one item. Opening the page rebuilds from the cached
 * profiles and then requests a fetch, whose event refreshes the list again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class ClassroomMenuPage : TopMenuPage<ClassroomMenuPage>
{
	public StudentListItem StudentListItemPrefab;

	public GameObject StudentList;
	public InputField Filter;
	public Text NoStudentsLabel;
	public GameObject LoadingIndicator;
	public GameObject AddStudentButton;

	private List<StudentListItem> studentItems = new List<StudentListItem>();

	protected override void Awake ()
	{
		base.Awake ();

		// These are subscribed in Awake and removed in OnDestroy so the static events stop calling
		// into a destroyed page.
		StudentManager.OnProfileUpdated += this.UpdateStudentList;
		StudentManager.OnStudentsFetched += this.UpdateStudentList;
		StudentManager.OnStudentProfileUpdated += this.UpdateSingleStudent;
	}

	protected override void OnDestroy ()
	{
		StudentManager.OnProfileUpdated -= this.UpdateStudentList;
		StudentManager.OnStudentsFetched -= this.UpdateStudentList;
		StudentManager.OnStudentProfileUpdated -= this.UpdateSingleStudent;

		base.OnDestroy ();
	}

	protected override void Open ()
	{
		base.Open ();

		this.UpdateStudentList ();
		// This overrides ApplyFilter's hiding of the indicator, so it shows while no profiles are
		// cached until a later event reruns ApplyFilter.
		this.LoadingIndicator.SetActive (StudentManager.StudentProfiles.Count == 0);

		this.NoStudentsLabel.gameObject.SetActive (false);
		// ApplyFilter just turned these on, so they stay hidden until the next fetch or update
		// event runs it again.
		this.AddStudentButton.SetActive (false);

		StudentManager.FetchStudents (false);
	}

	private void UpdateStudentList ()
	{
		this.Clear ();

		foreach (Student profile in StudentManager.StudentProfiles.Values) {
			StudentListItem instance = InstantiateExtensions.InstantiateAndPrepare<StudentListItem> (this.StudentList, this.StudentListItemPrefab, true);
			instance.Init (profile);
			this.studentItems.Add (instance);
		}

		this.SortStudents ();
		this.ApplyFilter ();
	}

	private void UpdateSingleStudent (Student profile)
	{
		// Items are matched by UserId, so an update for an unknown student adds a new item.
		StudentListItem instance = this.studentItems.Find (item => item.Profile.UserId == profile.UserId);
		if (instance == null) {
			instance = InstantiateExtensions.InstantiateAndPrepare<StudentListItem> (this.StudentList, this.StudentListItemPrefab, true);
			this.studentItems.Add (instance);
		}

		instance.Init (profile);
		this.SortStudents ();
		this.ApplyFilter ();
	}

	private void Clear ()
	{
		// Every child of the container is destroyed, not only the tracked items.
		foreach (Transform itemTransform in this.StudentList.transform) {
			Destroy (itemTransform.gameObject);
		}
		this.studentItems.Clear ();
	}

	private void SortStudents ()
	{
		// Sibling order is display order, so moving each item last in name order sorts the
		// children: Cara, Ali, Ben become Ali, Ben, Cara.
		var sorted = this.studentItems.OrderBy (item => item.Profile.Name);

		foreach (StudentListItem item in sorted) {
			item.transform.SetAsLastSibling ();
		}
	}

	public void ApplyFilter ()
	{
		string filter = this.Filter.text;

		bool foundStudent = false;
		foreach (StudentListItem item in this.studentItems) {
			// The match is a case-insensitive substring test, and an empty filter matches every
			// name.
			bool matching = item.Profile.Name.ToLower ().Contains (filter.ToLower ());
			item.gameObject.SetActive (matching);
			if (matching) {
				foundStudent = true;
			}
		}

		this.LoadingIndicator.SetActive (false);
		this.NoStudentsLabel.gameObject.SetActive (!foundStudent);
		this.AddStudentButton.SetActive (true);

		// With no items the empty-list message is used; with items but no match, the message
		// quotes the filter text.
		if (this.studentItems.Count == 0) {
			this.NoStudentsLabel.text = "You do not have any students.";
		} else if (!foundStudent) {
			this.NoStudentsLabel.text = "No student with the name: " + filter;
		}
	}

	public void OnAddStudentClicked ()
	{
		SimpleMenuPage<StudentInviteMenuPage>.Show ();
	}

    public void OnStarAssignmentClicked()
    {
        MassAssignmentForm.ShowStars();
    }
}
