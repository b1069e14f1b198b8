/*
 * Sends a password-reset request for an entered email once it checks as a valid address, then
 * reports the outcome to the player and to analytics. Show can prefill the field; a null email
 * leaves it empty.
 */
using BestHTTP;
using System;
using UnityEngine;

public class AuthForgotPassMenuPage : AnimatedMenuPage<AuthForgotPassMenuPage>
{
	public NativeEditBox InputEmail;

	public FormValidationWithEvents FormValidation;

	public static void Show(string email = null)
	{
		MenuPage<AuthForgotPassMenuPage>.CreateInstance(null);
		MenuPage<AuthForgotPassMenuPage>.Instance.Open();
		MenuPage<AuthForgotPassMenuPage>.Instance.InputEmail.text = (email ?? string.Empty);
	}

	protected override void Awake()
	{
		base.Awake();
		this.InputEmail.SetFocus(true);
	}

	public void OnResetPasswordClick()
	{
		if (this.FormValidation.ValidateInput(global::FormValidation.Validation.ValidEmail, true, "You have to enter a valid email", false, false))
		{
			GenericWaitingScreen.StartWaiting(null, "Sending email...", false, null);
			AnalyticsManager.LogResetPassAttempt();
			ApiRequest webApiRequest = new ApiRequest("/profile/password/reset/init", HTTPMethods.Post, null, true);
			webApiRequest.AddParameter("email", this.InputEmail.text);
			webApiRequest.Execute(new Action<ApiResponse>(this.OnResetPasswordFinished));
		}
	}

	private void OnResetPasswordFinished(ApiResponse response)
	{
		GenericWaitingScreen.StopWaiting(base.gameObject);
		string result;
		if (response.IsSuccess)
		{
			GenericChoicePopup.Show(string.Empty, "Instructions on how to reset your password have been sent to your email", new string[]
			{
				"OK"
			}, delegate(int? answerIndex)
			{
				// Tapping OK runs OnBackPressed, which leaves this page once the player has read
				// the message.
				this.OnBackPressed();
			}, false);
			result = "Email sent";
		}
		else
		{
			// 404 means the email is unknown and is shown inline on the field; every other failure
			// gets a generic popup. Each branch sets the result string that is logged at the end.
			int status = response.Status;
			if (status != 404)
			{
				GenericErrorPopup.Show("Failed to send email. Please try again later.", null);
				result = "Failed to send email";
			}
			else
			{
				this.FormValidation.ShowError("Email not found. Please verify your email and try again.");
				result = "Email not found";
			}
		}
		AnalyticsManager.LogResetPassResult(result);
	}
}
