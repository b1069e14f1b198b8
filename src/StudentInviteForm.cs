using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Form that lists the instruments a student can be invited for. The submit button is shown only
/// while at least one instrument is selected.
/// </summary>
public class StudentInviteForm : SimpleMenuPage<StudentInviteForm>
{
    public Text Info;
    public GameObject InstrumentSelector;
    public StudentInviteFormInstrument InstrumentModel;
    public Button SubmitButton;

    private string username;
    private Student profile;
    private List<StudentInviteFormInstrument> InstrumentButtons;
    
    /// <summary>
    /// Show the Student Invite Form for the given username.
    /// </summary>
    /// <param name="username">The username of the student.</param>
    public static void Show(string username)
    {
        SimpleMenuPage<StudentInviteForm>.Show();
        MenuPage<StudentInviteForm>.Instance.Initialize(username);
    }

    /// <summary>
    /// Show the Student Invite Form for the given profile.
    /// </summary>
    /// <param name="profile">The profile of the student.</param>
    public static void Show(Student profile)
    {
        SimpleMenuPage<StudentInviteForm>.Show();
        MenuPage<StudentInviteForm>.Instance.Initialize(profile.Username, profile);
    }
    
    /// <summary>
    /// Performs all setup for the page.
    /// </summary>
    public void Initialize(string username, Student profile = null)
    {
        this.username = username;
        this.profile = profile;
        this.InstrumentButtons = new List<StudentInviteFormInstrument>();
        // Every "X" in the label becomes the display name. A later Initialize on the same instance
        // only changes the text if it still contains an X.
        this.Info.text = this.Info.text.Replace("X", profile != null ? profile.Name : username);
        this.InitializeInstruments();
        this.RefreshSubmitButton();
    }

    /// <summary>
    /// Evaluates whether the submit button should be shown or hidden, based on current Initialize() context.
    /// </summary>
    public void RefreshSubmitButton()
    {
        this.SubmitButton.gameObject.SetActive(
            this.InstrumentButtons.Any(instrumentButton => instrumentButton.Selected)
        );
    }
    
    /// <summary>
    /// Send out the invite and close the page.
    /// </summary>
    public void OnInviteClicked()
    {
        // Sends one InviteStudent call per selected instrument, always by username, even when a
        // profile was given.
        foreach (Instrument instrument in this.InstrumentButtons.Where(ib => ib.Selected).Select(ib => ib.Instrument))
        {
            StudentManager.InviteStudent(this.username, instrument);
        }
        this.Close();
        // The search page may not exist. When it does, its query and results are cleared after the
        // invite is sent.
        if (MenuPage<StudentInviteMenuPage>.Instance != null)
        {
            MenuPage<StudentInviteMenuPage>.Instance.Reset();
        }
        GenericChoicePopup.Show(
            string.Empty,
            "Invitation was sent to " + (this.profile != null ? this.profile.Name : this.username),
            new[] { "Close" },
            null,
            false
        );
    }

    private void InitializeInstruments()
    {
        foreach (Instrument instrument in StudentManager.AvailableInstruments)
        {
            // Without a profile, every available instrument is offered. With one, only the
            // instruments the student does not already have.
            if ((this.profile != null && !this.profile.Instruments.Contains(instrument)) || this.profile == null)
            {
                StudentInviteFormInstrument button = InstantiateExtensions.InstantiateAndPrepare<StudentInviteFormInstrument>(
                    this.InstrumentSelector, 
                    this.InstrumentModel,
                    false,
                    null
                );
                button.Initialize(instrument);
                this.InstrumentButtons.Add(button);
            }
        }
        // The template is destroyed once the copies are made, so this instance cannot copy it
        // again.
        Destroy(this.InstrumentModel.gameObject);
    }
}
