/*
 * Collects an email for the current profile and posts it to the profile update endpoint; on
 * success it stores the email locally and moves on. The next step depends on whether a
 * ShopMenuPage instance exists: with one it continues the upgrade flow, otherwise the auth
 * sequence advances. The onCompleted callback runs whenever the page closes.
 */
using BestHTTP;
using System;
using UnityEngine;

public class AuthAddEmailMenuPage : SimpleMenuPage<AuthAddEmailMenuPage>
{
	public NativeEditBox InputEmail;

	public FormValidationWithEvents FormValidation;

	private Action callback;

	public static void Show(Action onCompleted)
	{
		MenuPage<AuthAddEmailMenuPage>.CreateInstance(null);
		MenuPage<AuthAddEmailMenuPage>.Instance.Open();
		// The callback is stored after Open returns; Close is what invokes it.
		MenuPage<AuthAddEmailMenuPage>.Instance.callback = onCompleted;
	}

	protected override void Awake()
	{
		base.Awake();
		AnalyticsManager.LogScreenSetEmailOpen();
		this.InputEmail.SetFocus(true);
	}

	protected override void Close()
	{
		base.Close();
		if (this.callback != null)
		{
			this.callback();
		}
	}

	public void OnEmailAddButtonClicked()
	{
		if (this.FormValidation.ValidateInput(global::FormValidation.Validation.ValidEmail, true, "You have to enter a valid email address", false, false))
		{
			ApiRequest webApiRequest = new ApiRequest("/profile/update", HTTPMethods.Post, null, true);
			webApiRequest.AddParameter("email", this.InputEmail.text);
			webApiRequest.Execute(new Action<ApiResponse>(this.PostAddEmailFinished));
			string label = (!(MenuPage<ShopMenuPage>.Instance != null)) ? "Creating profile..." : "Saving profile...";
			GenericWaitingScreen.StartWaiting(null, label, false, null);
		}
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		if (MenuPage<ShopMenuPage>.Instance != null)
		{
			MenuPage<ShopMenuPage>.Instance.CancelUpgrade();
		}
		else
		{
			AuthStartUpMenuPage.ShowNextAuthScreen();
		}
	}

	private void PostAddEmailFinished(ApiResponse response)
	{
		GenericWaitingScreen.StopWaiting(null);
		if (response.IsSuccess)
		{
			// The local copy is lowercased, while the request sent the text as typed. Close then
			// runs the callback before the next step.
			SingletonBehaviour<ProfileManager>.Instance.Current.SetEmail(this.InputEmail.text.ToLower());
			this.Close();
			if (MenuPage<ShopMenuPage>.Instance != null)
			{
				UpgradeHelper.SendUpgradeEmail();
			}
			else
			{
				AuthStartUpMenuPage.ShowNextAuthScreen();
			}
		}
		else
		{
			// 400 and 405 show an inline invalid-email error, and 409 an already-registered error.
			// Any other status falls through to a generic popup and an error log.
			switch (response.Status)
			{
			case 400:
			case 405:
				this.FormValidation.ShowError("Please enter a valid email address");
				return;
			case 409:
				this.FormValidation.ShowError("This email is already registered");
				return;
			}
			GenericErrorPopup.Show("An error occurred. Please try again later.", null);
			Debug.LogError("HTTP request error: " + response);
		}
	}
}
