/*
 * Shows a form for inviting one user as a student on chosen instruments. Either Show overload
 * opens the singleton page and then calls Initialize. Initialize fills the greeting, builds one
 * toggle per instrument the student doesn't already play and sets the submit button.
 * OnInviteClicked sends one invite per selected instrument, closes the form, resets the search
 * page if it exists and confirms with a popup.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SpiceTools;

public class StudentInviteForm : SimpleMenuPage<StudentInviteForm>
{	
	public Text Info;
	public GameObject InstrumentSelector;
	public StudentInviteFormInstrument InstrumentModel;
	public Button SubmitButton;

	private string username;
	private Student profile;
	private List<StudentInviteFormInstrument> InstrumentButtons;

	public static void Show(string username)
	{
		Show();
		Instance.Initialize(username);
	}
	
	public static void Show(Student profile)
	{
		Show();
		Instance.Initialize(profile.Username, profile);
	}

	public void Initialize(string username, Student profile = null)
	{
		this.username = username;
		this.profile = profile;
		InstrumentButtons = new List<StudentInviteFormInstrument>();
		
		// This replaces every "X" in the label's current text, so it works only while the label
		// still holds that placeholder.
		Info.text = Info.text.Replace("X", profile != null ? profile.Name : username);
		
		InitializeInstruments();
		RefreshSubmitButton();
	}
	
	void InitializeInstruments()
	{
		foreach (var instr in TeacherProfileManager.AvailableInstruments)
		{
			// With no profile, every available instrument is offered; with a profile, instruments
			// the student already has are skipped.
			if ((profile != null && !profile.Instruments.Contains(instr)) || profile == null)
			{
				var instrument = InstrumentSelector.InstantiateAndPrepare(InstrumentModel);
				instrument.Initialize(instr);
				InstrumentButtons.Add(instrument);
			}
		}
		
		// The template is destroyed after cloning, so it can serve only one InitializeInstruments
		// run per form instance.
		Destroy(InstrumentModel.gameObject);
	}
	
	public void RefreshSubmitButton()
	{
		// Submit is shown only while at least one instrument is selected.
		SubmitButton.gameObject.SetActive(InstrumentButtons.Any((item) => item.Selected));
	}

	public void OnInviteClicked()
	{
		foreach (var instrument in InstrumentButtons
			.Where((item) => item.Selected)
			.Select((item) => item.Instrument))
		{
			TeacherProfileManager.Instance.InviteStudent(username, instrument);
		}
		
		Close();
		if (StudentInviteMenuPage.Instance != null)
		{
			StudentInviteMenuPage.Instance.Reset();
		}
		
		GenericChoicePopup.Show(string.Empty, "Invitation was sent to " + (profile != null ? profile.Name : username), new string[]{"Close"});
	}
}
