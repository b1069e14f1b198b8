/*
 * Sets a username on the current profile in three steps: validate it locally, ask
 * ProfileAvailability whether the name is free, then post it to the profile update endpoint. The
 * name is stored on the local profile only after the server accepts it, and then the page closes
 * and the auth sequence advances.
 */
using BestHTTP;
using System;
using UnityEngine;

public class AuthSetUsernameMenuPage : SimpleMenuPage<AuthSetUsernameMenuPage>
{
	public NativeEditBox InputUsername;

	public FormValidationWithEvents FormValidation;

	protected override void Awake()
	{
		base.Awake();
		AnalyticsManager.LogScreenSetUsernameOpen();
		this.InputUsername.SetFocus(true);
	}

	public void OnSetUsernameButtonClicked()
	{
		if (this.FormValidation.ValidateInput(global::FormValidation.Validation.ValidUsername, true, "You have to enter a valid username (no @ allowed)", false, false))
		{
			ProfileAvailability.CheckUsername(this.InputUsername.text, new Action<bool>(this.OnUsernameAvailabilityChecked));
		}
	}

	private void OnUsernameAvailabilityChecked(bool available)
	{
		if (available)
		{
			this.PostChangeUsername();
		}
		else
		{
			this.FormValidation.ShowError("This username is already in use, please choose a different one");
		}
	}

	private void PostChangeUsername()
	{
		ApiRequest webApiRequest = new ApiRequest("/profile/update", HTTPMethods.Post, null, true);
		webApiRequest.AddParameter("onlyUsername", 1);
		webApiRequest.AddParameter("username", this.InputUsername.text);
		webApiRequest.Execute(new Action<ApiResponse>(this.PostChangeUsernameFinished));
		// The waiting screen starts after Execute is called and is stopped first thing in the
		// reply handler.
		GenericWaitingScreen.StartWaiting(null, "Creating profile...", false, null);
	}

	private void PostChangeUsernameFinished(ApiResponse response)
	{
		GenericWaitingScreen.StopWaiting(null);
		if (response.IsSuccess)
		{
			SingletonBehaviour<ProfileManager>.Instance.Current.SetUsername(this.InputUsername.text);
			this.Close();
			AuthStartUpMenuPage.ShowNextAuthScreen();
		}
		else
		{
			// The availability check and the update are separate requests, so a 409 here is still
			// reported as a taken name. 400 and 405 mean the server rejected the format.
			switch (response.Status)
			{
			case 400:
			case 405:
				this.FormValidation.ShowError("Please enter a valid username (no @ allowed)");
				return;
			case 409:
				this.FormValidation.ShowError("This username is already in use");
				return;
			}
			GenericErrorPopup.Show("An error occurred. Please try again later.", null);
			Debug.LogError("HTTP request error: " + response);
		}
	}
}
