/*
 * Collects a teacher enrollment form and posts it to the server. Start hides the name and email
 * fields the current profile already holds, hides the whole first section when all three are
 * hidden, creates the work-option flags and sets the submit button state. SelectInstrument and
 * SelectWorkOption each toggle a choice and call UpdateSubmitButton, which allows submitting only
 * when every shown field, the school name, at least one instrument and at least one work option
 * are filled. OnSubmitClicked sends only the shown fields plus the selections. OnRequestFinished
 * either shows an error popup or switches to the confirmation content, which Close checks to
 * decide whether to reload the profile.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Code.State.Core;
using Newtonsoft.Json;
using P31RestKit;
using Utilities;
using BestHTTP;

/// <summary>
/// Body read from a failed response; only Email is used, and the value "unacceptable" selects the
/// invalid-email message.
/// </summary>
public class TeacherEnrollmentResponse
{
    public string Email { get; set; }
}

public class TeacherEnrollmentForm : SimpleMenuPage<TeacherEnrollmentForm>
{
    public ScrollListItem[] Instruments;
    public GameObject[] WorkOptions;

    /// The color/background color of a selected button
    public Color SelectedColor;

    /// The color/background color of a deselected button.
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
    /// Flag i means workOptions[i] is chosen and WorkOptions[i] is its button; the array is created
    /// in Start, so the toggle and submit-state methods need Start to have run first.
    /// </summary>
    private bool[] selectedWorkOptions;
    private static string[] workOptions = new string[]
    {
        "music_school",
        "generic_school",
        "private_teacher",
        "other"
    };


    public void Start()
    {
        if (!string.IsNullOrEmpty(ProfileManager.Instance.Current.FirstName))
        {
            FirstName.gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(ProfileManager.Instance.Current.LastName))
        {
            LastName.gameObject.SetActive(false);
        }
        // The email field stays visible when the stored email is missing or fails the format
        // check, so the user must enter it again.
        if (!string.IsNullOrEmpty(ProfileManager.Instance.Current.Email) &&
           ProfileManager.Instance.Current.IsValidEmailFormat())
        {
            Email.gameObject.SetActive(false);
        }

        // The first section is hidden only when all three fields are hidden, e.g. a profile with
        // both names but an invalid email keeps the section.
        if (!FirstName.gameObject.activeSelf && !LastName.gameObject.activeSelf && !Email.gameObject.activeSelf)
        {
            foreach(var obj in FirstSectionObjects)
            {
                obj.SetActive(false);
            }
        }

        this.selectedWorkOptions = new bool[TeacherEnrollmentForm.workOptions.Length];

        this.UpdateSubmitButton();
    }

	protected override void Close()
	{
        // Content is set to ConfirmationContent only after a successful submission, so the profile
        // is reloaded only in that case.
        if (this.Content == this.ConfirmationContent)
		{
            ProfileManager.Instance.ReloadProfile();
		}

		base.Close();
	}

    public void SelectInstrument(string instrumentName)
    {
        // The match is on the item's displayed label text and is case-sensitive; First throws
        // InvalidOperationException when no label matches.
        var instrument = this.Instruments.First(item => item.text.text == instrumentName);
        instrument.Selected = !instrument.Selected;
        this.UpdateSubmitButton();
    }

    /// Selects the work offer at the specified positions.
    public void SelectWorkOption(int position)
    {
        var option = this.WorkOptions[position];
        // The position must be valid for both WorkOptions and selectedWorkOptions, or the indexing
        // throws.
        this.selectedWorkOptions[position] = !this.selectedWorkOptions[position];
        if (this.selectedWorkOptions[position])
        {
            this.ChangeColor(option, this.SelectedColor, this.SelectedColor);
        }
        else
        {
            // A selected option gets SelectedColor for both background and text; a deselected one
            // returns to DeselectedColor with white text.
            this.ChangeColor(option, this.DeselectedColor, Color.white);
        }
        this.UpdateSubmitButton();
    }

    /// Updates the state of the submit button.
    public void UpdateSubmitButton()
    {
        // A hidden field counts as satisfied, e.g. with FirstName hidden because the profile has a
        // first name, the first clause is true whatever its text. Shown fields only need to be
        // non-empty; the email format is not checked here.
        bool canSubmit = (!this.FirstName.gameObject.activeSelf || !string.IsNullOrEmpty(this.FirstName.text)) &&
                         (!this.LastName.gameObject.activeSelf || !string.IsNullOrEmpty(this.LastName.text)) &&
                         (!this.Email.gameObject.activeSelf || !string.IsNullOrEmpty(this.Email.text)) &&
                         !string.IsNullOrEmpty(this.SchoolName.text) && 
                         this.SelectedInstruments.Count > 0 && 
                         this.selectedWorkOptions.Any(item => item);
        this.ChangeColor(
            this.SubmitButton, 
            (canSubmit) ? this.SelectedColor : this.DeselectedColor,
            Color.white);
        // Disabling both components stops clicks and the press animation; the colour change alone
        // only signals the state.
        this.SubmitButton.GetComponent<ButtonAnimator>().enabled = canSubmit;
        this.SubmitButton.GetComponent<Button>().enabled = canSubmit;
    }

    /// Callback method executed when the user clicks the submit button.
    public void OnSubmitClicked()
    {
        // The request starts with no JSON body; all values are added as fields below.
        var request = new P31WebRequest("/teacher", HTTPMethods.Post, jsonObject: null, addSecurityHash: true);
        // Hidden fields are not sent, since their values already come from the profile.
        if (this.FirstName.gameObject.activeSelf)
        {
            request.AddField("first_name", this.FirstName.text);
        }
        if (this.LastName.gameObject.activeSelf)
        {
            request.AddField("last_name", this.LastName.text);
        }
        if (this.Email.gameObject.activeSelf)
        {
            request.AddField("email", this.Email.text);
        }
        // Instrument labels are sent lowercased, e.g. "Piano" becomes "piano".
        request.AddField("teaches", this.SelectedInstruments.Select(item => item.ToLower()));
        request.AddField("works_as", this.SelectedWorkOptions);
        request.AddField("school", this.SchoolName.text);
        // The slider is used as a switch: a value of 1 or more sends true.
        request.AddField("wants_students", this.WantsStudentsSwitch.value >= 1.0d);

        // The loading screen stays up until OnRequestFinished hides it.
        request.Execute(this.OnRequestFinished);
        GenericLoadingScreen.Show("Enrolling you as teacher...");
    }
    #region Helper methods (private)

    private void OnRequestFinished(WebResponse response)
    {
        GenericLoadingScreen.Hide();
        if (!response.IsSuccess)
        {
            Debug.Log("Couldn't enroll as teacher: " + response.StringResponse);
            TeacherEnrollmentResponse teacherEnrollmentResp = null;
            // If the body cannot be parsed, the error is logged and the generic error popup is
            // shown.
            try
            {
                teacherEnrollmentResp = JsonConvert.DeserializeObject<TeacherEnrollmentResponse>(response.StringResponse);
            }
            catch (Exception ex)
            {
                Debug.Log("Couldn't deserialize teacher enrollment response: " + ex.Message);
            }
            if (teacherEnrollmentResp != null && teacherEnrollmentResp.Email == "unacceptable")
            {
                GenericErrorPopup.Show("Could not enroll as teacher: invalid email address.");
            }

            else
            {
                GenericErrorPopup.Show("Could not enroll as teacher: unknown error occurred.");
            }
            // On failure the form stays as it was, so the user can correct it and submit again.
            return;
        }

        FormContent.gameObject.SetActive(false);
        ConfirmationContent.gameObject.SetActive(true);
        // Recording the confirmation as Content is what lets Close detect a successful enrollment.
        this.Content = ConfirmationContent;
    }

    /// <summary>
    /// GetComponentsInChildren also returns components on the container itself, so its own Image
    /// and Text are recoloured too.
    /// </summary>
    private void ChangeColor(GameObject container, Color backgroundColor, Color textColor)
    {
        var images = container.GetComponentsInChildren<Image>();
        var texts = container.GetComponentsInChildren<Text>();

        foreach (var image in images)
        {
            image.color = backgroundColor;
        }
        foreach (var text in texts)
        {
            text.color = textColor;
        }
    }

    /// Returns all selected instruments
    private List<string> SelectedInstruments
    {
        get
        {
            // Returns the label texts, which both the count check and the request's "teaches"
            // field use.
            return this.Instruments.Where(item => item.Selected).Select(item => item.text.text).ToList();
        }
    }

    /// Returns all selected work offers.
    private List<string> SelectedWorkOptions
    {
        get
        {
            var result = new List<string>();
            // The order follows workOptions, e.g. flags [true, false, true, false] give
            // ["music_school", "private_teacher"].
            for (int i = 0; i < this.selectedWorkOptions.Length; i++)
            {
                if (this.selectedWorkOptions[i])
                {
                    result.Add(workOptions[i]);
                }
            }
            return result;
        }
    }
    #endregion
}
