/*
 * Sets the user's name in three stages: local format validation, a server availability check
 * through UsernameChecker, then a POST that updates only the username. On success the local
 * profile is updated and the auth chain continues. Server rejections appear as field errors or a
 * popup.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class AuthSetUsernameMenuPage : SimpleMenuPage<AuthSetUsernameMenuPage>
{
	public NativeEditBox InputUsername;
	public Button ButtonSetUsername;
	public FormValidationWithEvents FormValidation;

	protected override void Awake()
	{
		base.Awake();
		Hook.TrackUsernameScreen();

		this.InputUsername.SetFocus(true);
	}

	public void OnSetUsernameButtonClicked()
	{
		if (this.FormValidation.ValidateInput(global::FormValidation.ValidationType.ValidUsername, true, "You have to enter a correct username (no @ allowed)"))
		{
			UsernameChecker.IsUsernameAvailable(InputUsername.text, OnUsernameAvailabilityChecked);
		}
	}

	protected void OnUsernameAvailabilityChecked(bool isAvailable)
	{
		if (isAvailable)
		{
			PostChangeUsername();
		}
		else
		{
			FormValidation.ShowError("This username is already in use, please choose a different one");
		}
	}

	private void PostChangeUsername()
	{
		var httpRequest = new HttpRequestBuilder("/profile/update", HTTPMethods.Post);
		httpRequest.PostField("onlyUsername", 1);
		httpRequest.PostField("username", InputUsername.text);
		httpRequest.Execute(PostChangeUsernameFinished);
		
		GenericWaitingScreen.StartWaiting(null, "Creating profile...", interactable:false);
	}

	private void PostChangeUsernameFinished(HttpResponse response)
	{
		GenericWaitingScreen.StopWaiting(null);

		if (response.IsSuccess)
		{
			// Must come before ShowNextAuthScreen, which reopens this page for as long as the
			// current profile's username is empty.
			ProfileManager.Instance.Current.SetUsername(InputUsername.text);
			
			Close();
			AuthStartUpMenuPage.ShowNextAuthScreen();
		}
		else
		{
			// 409 is shown as the name being taken, and 400 and 405 as an invalid name; any other
			// status logs the response and shows a popup.
			switch (response.Status)
			{
				case 409:
					this.FormValidation.ShowError("This username is already in use");
					break;
				case 400:
				case 405:
					this.FormValidation.ShowError("Please enter a valid username (no @ allowed)");
					break;
				default:
					GenericErrorPopup.Show("An error occurred. Please try again later.");
					Debug.LogError("HTTP request error: " + response);
					break;
			}
		}
	}
}
