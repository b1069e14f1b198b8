/*
 * Collects a teacher enrollment (names, email, school, instruments taught, kinds of work, whether
 * students are wanted) and posts it to the /teacher API. Start hides each identity field the
 * current profile already fills, and UpdateSubmitButton, rerun after every toggle, enables
 * submission only once all visible fields and both selections are filled. On success the form is
 * swapped for a confirmation view, which makes Close reload the profile. On failure the response
 * body is parsed to choose the error popup.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TeacherEnrollmentResponse
{
	public string Email { get; set; }
}

public class TeacherEnrollmentForm : SimpleMenuPage<TeacherEnrollmentForm>
{
	public ScrollListItem[] Instruments;

	public GameObject[] WorkOptions;

	public Color SelectedColor;

	public Color DeselectedColor;

	public InputField FirstName;

	public InputField LastName;

	public InputField Email;

	public InputField SchoolName;

	public Slider WantsStudentsSwitch;

	public GameObject SubmitButton;

	public CanvasGroup FormContent;

	public CanvasGroup ConfirmationContent;

	public GameObject[] FirstSectionObjects;

	/// <summary>
	/// One toggle flag per entry of workOptions, indexed the same way as WorkOptions.
	/// </summary>
	private bool[] selectedWorkOptions;

	/// <summary>
	/// Values sent for works_as, matched by index to the WorkOptions buttons.
	/// </summary>
	private static string[] workOptions = new string[] { "music_school", "generic_school", "private_teacher", "other" };

	public void Start()
	{
		if (!string.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.FirstName))
		{
			FirstName.gameObject.SetActive(value: false);
		}
		if (!string.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.LastName))
		{
			LastName.gameObject.SetActive(value: false);
		}
		// A temporary email counts as missing, so the email field stays visible for it.
		if (!string.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.Email) && !SingletonBehaviour<ProfileManager>.Instance.Current.HasTemporaryEmail())
		{
			Email.gameObject.SetActive(value: false);
		}
		// When all three identity fields are hidden, the whole first section is hidden too.
		if (!FirstName.gameObject.activeSelf && !LastName.gameObject.activeSelf && !Email.gameObject.activeSelf)
		{
			GameObject[] firstSectionObjects = FirstSectionObjects;
			foreach (GameObject gameObject in firstSectionObjects)
			{
				gameObject.SetActive(value: false);
			}
		}
		// Allocated here, so the work-option toggles and the submit check rely on Start having
		// run.
		selectedWorkOptions = new bool[workOptions.Length];
		UpdateSubmitButton();
	}

	protected override void Close()
	{
		// Content is switched to the confirmation view only after a successful submit, so only
		// then is the profile reloaded.
		if (Content == ConfirmationContent)
		{
			SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
		}
		base.Close();
	}

	public void SelectInstrument(string instrument)
	{
		// The label text must match an entry exactly; First throws when none does.
		ScrollListItem scrollListItem = Instruments.First(delegate(ScrollListItem item)
		{
			return item.text.text == instrument;
		});
		scrollListItem.Selected = !scrollListItem.Selected;
		UpdateSubmitButton();
	}

	public void SelectWorkOption(int index)
	{
		GameObject gameObject = WorkOptions[index];
		// index must be valid for both WorkOptions and workOptions; each call flips the option.
		selectedWorkOptions[index] = !selectedWorkOptions[index];
		if (selectedWorkOptions[index])
		{
			ChangeColor(gameObject, SelectedColor, SelectedColor);
		}
		else
		{
			ChangeColor(gameObject, DeselectedColor, Color.white);
		}
		UpdateSubmitButton();
	}

	private void ChangeColor(GameObject gameObject, Color textColor, Color backgroundColor)
	{
		// Images take the first color and Text labels the second; a deselected option gets
		// DeselectedColor images and white labels.
		Image[] images = gameObject.GetComponentsInChildren<Image>();
		Text[] labels = gameObject.GetComponentsInChildren<Text>();
		foreach (Image image in images)
		{
			image.color = textColor;
		}
		foreach (Text label in labels)
		{
			label.color = backgroundColor;
		}
	}

	private List<string> SelectedInstruments
	{
		get
		{
			return (from item in Instruments
				where item.Selected
				select item.text.text).ToList();
		}
	}

	private List<string> SelectedWorkOptions
	{
		get
		{
			List<string> selectedOptions = new List<string>();
			// Maps set flags to wire names, e.g. [true, false, true, false] gives music_school and
			// private_teacher.
			for (int i = 0; i < selectedWorkOptions.Length; i++)
			{
				if (selectedWorkOptions[i])
				{
					selectedOptions.Add(workOptions[i]);
				}
			}
			return selectedOptions;
		}
	}

	public void UpdateSubmitButton()
	{
		// Hidden identity fields count as filled; the school name, at least one instrument and at
		// least one work option are always required.
		bool isComplete = ((!FirstName.gameObject.activeSelf || !string.IsNullOrEmpty(FirstName.text)) && (!LastName.gameObject.activeSelf || !string.IsNullOrEmpty(LastName.text)) && (!Email.gameObject.activeSelf || !string.IsNullOrEmpty(Email.text)) && !string.IsNullOrEmpty(SchoolName.text) && SelectedInstruments.Count > 0 && selectedWorkOptions.Any((bool selected) => selected));
		ChangeColor(SubmitButton, (!isComplete) ? DeselectedColor : SelectedColor, Color.white);
		// Both the animator and the Button are disabled, so an incomplete form neither animates
		// nor responds to clicks.
		SubmitButton.GetComponent<ButtonAnimator>().enabled = isComplete;
		SubmitButton.GetComponent<Button>().enabled = isComplete;
	}

	public void OnSubmitClicked()
	{
		ApiRequest restRequest = new ApiRequest("/teacher", HTTPMethods.Post, null, true);
		// Only fields still shown are sent, so values already on the profile are not resubmitted.
		if (FirstName.gameObject.activeSelf)
		{
			restRequest.AddParameter("first_name", FirstName.text);
		}
		if (LastName.gameObject.activeSelf)
		{
			restRequest.AddParameter("last_name", LastName.text);
		}
		if (Email.gameObject.activeSelf)
		{
			restRequest.AddParameter("email", Email.text);
		}
		restRequest.AddParameter("teaches", SelectedInstruments.Select((string it) => it.ToLower()));
		restRequest.AddParameter("works_as", SelectedWorkOptions);
		restRequest.AddParameter("school", SchoolName.text);
		// The slider acts as a switch: only a value of 1 or more sends true.
		restRequest.AddParameter("wants_students", WantsStudentsSwitch.value >= 1.0);
		restRequest.Execute(OnRequestFinished);
		GenericLoadingScreen.Show("Enrolling you as teacher...");
	}

	private void OnRequestFinished(ApiResponse response)
	{
		// Hides the loading screen shown by OnSubmitClicked.
		GenericLoadingScreen.Hide();
		if (!response.IsSuccess)
		{
			Debug.Log("Couldn't enroll as teacher: " + response.StringResponse);
			TeacherEnrollmentResponse teacherEnrollmentResponse = null;
			try
			{
				teacherEnrollmentResponse = JsonConvert.DeserializeObject<TeacherEnrollmentResponse>(response.StringResponse);
			}
			catch (System.Exception ex)
			{
				Debug.Log("Couldn't deserialize teacher enrollment response: " + ex.Message);
			}
			// An email value of "unacceptable" in the error body gives the invalid-email message;
			// an unparsable body or any other content gives the generic one.
			if (teacherEnrollmentResponse != null && teacherEnrollmentResponse.Email == "unacceptable")
			{
				GenericErrorPopup.Show("Could not enroll as teacher: invalid email address.");
			}
			else
			{
				GenericErrorPopup.Show("Could not enroll as teacher: unknown error occurred.");
			}
		}
		else
		{
			FormContent.gameObject.SetActive(false);
			ConfirmationContent.gameObject.SetActive(true);
			// Setting Content to the confirmation view makes Close reload the profile.
			Content = ConfirmationContent;
		}
	}
}
