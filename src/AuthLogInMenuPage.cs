/*
 * Logs in with an email or username plus a password through ProfileManager; on success it closes
 * and lets the auth sequence pick the next screen. One FormValidation component serves both
 * inputs, so its field is pointed at the right input before every validation or error call. Server
 * failures map to popups or inline errors by status code.
 */
using System;
using UnityEngine;

public class AuthLogInMenuPage : SimpleMenuPage<AuthLogInMenuPage>
{
	/// <summary>
	/// The multi-field offset is used for the empty-identifier check, and the single-field offset
	/// for errors after a server reply.
	/// </summary>
	private static readonly Vector3 ErrorOffsetMultiField = new Vector3(70f, 0f, 0f);

	private static readonly Vector3 ErrorOffsetSingleField = new Vector3(70f, 70f, 0f);

	public NativeEditBox InputEmailUsername;

	public NativeEditBox InputPassword;

	public FormValidationWithEvents FormValidation;

	protected override void Awake()
	{
		base.Awake();
		this.InputEmailUsername.SetFocus(true);
	}

	public void OnEmailUsernameEntered()
	{
		this.InputPassword.SetFocus(true);
	}

	public void OnLogInButtonClicked()
	{
		// The identifier is checked only for emptiness, since it may be either an email or a
		// username.
		if (string.IsNullOrEmpty(this.InputEmailUsername.InputField.text.Trim()))
		{
			this.FormValidation.field = this.InputEmailUsername.InputField;
			this.FormValidation.ShowError(AuthLogInMenuPage.ErrorOffsetMultiField, "Please enter your email or username", true, true);
			return;
		}
		this.FormValidation.field = this.InputPassword.InputField;
		if (this.FormValidation.ValidateInput(global::FormValidation.Validation.ValidPassword, true, "Please enter your password", false, false))
		{
			GenericWaitingScreen.StartWaiting(null, "Signing in...", false, null);
			SingletonBehaviour<ProfileManager>.Instance.LogIn(this.InputEmailUsername.text.Trim(), this.InputPassword.text, new Action<ApiResponse>(this.OnLoginFinished));
		}
	}

	private void OnLoginFinished(ApiResponse response)
	{
		// Unity's overloaded equality treats a destroyed page as null, so a reply that arrives
		// after the page is gone is dropped.
		if (this == null)
		{
			return;
		}
		if (!response.IsSuccess)
		{
			this.HandleAuthenticationResponse(response);
		}
		else
		{
			this.Close();
			AuthStartUpMenuPage.ShowNextAuthScreen();
		}
	}

	public void OnForgotPassLinkClicked()
	{
		// The identifier is carried to the reset page only when it is a valid email; a username
		// opens that page blank.
		if (global::FormValidation.ValidateInput(this.InputEmailUsername.InputField, global::FormValidation.Validation.ValidEmail, false, string.Empty))
		{
			AuthForgotPassMenuPage.Show(this.InputEmailUsername.text.Trim());
		}
		else
		{
			AuthForgotPassMenuPage.Show(null);
		}
		AnalyticsManager.LogScreenForgotPasswordOpen();
	}

	private void ForceShowFields()
	{
		this.InputPassword.GetComponent<NativeEditHider>().ForceVisibility(true);
		this.InputEmailUsername.GetComponent<NativeEditHider>().ForceVisibility(true);
	}

	private void HandleAuthenticationResponse(ApiResponse response)
	{
		switch (response.Status)
		{
		case 400:
			GenericErrorPopup.Show("Please upgrade the app. (Game version not valid)", null);
			return;
		case 402:
			GenericErrorPopup.Show("Your account has been blocked for violating our Terms of Service by using illegal version of the app.\r\nFor more information please visit Privaren Support.", null);
			return;
		case 406:
			this.FormValidation.field = this.InputEmailUsername.InputField;
			this.FormValidation.ShowError(AuthLogInMenuPage.ErrorOffsetSingleField, "This email have been reserved for GuitarBots user, please use the same password to log in.", true, false);
			this.ForceShowFields();
			return;
		default:
			{
				this.InputPassword.text = string.Empty;
				this.FormValidation.field = this.InputPassword.InputField;
				string text = (!this.InputEmailUsername.text.Contains("@")) ? "username" : "email";
				this.FormValidation.ShowError(AuthLogInMenuPage.ErrorOffsetSingleField, "Failed to log in.\r\nPlease check your " + text + " or password.", true, false);
				this.ForceShowFields();
				return;
			}
		}
	}
}
