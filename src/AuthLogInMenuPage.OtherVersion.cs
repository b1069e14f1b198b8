/*
 * Log-in form with a single validator that is pointed at whichever field needs an error. The
 * email/username and password are checked locally, and after a half-second delay ProfileManager
 * performs the log-in. Failures arrive through the static OnAuthenticationResponse event, which
 * HandleAuthenticationResponse maps to field errors or a popup. Success closes the page and routes
 * to the next auth screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class AuthLogInMenuPage : SimpleMenuPage<AuthLogInMenuPage>
{
	private readonly Vector3 errorOffsetMultiField = new Vector3(70f, 0f, 0f);
	private readonly Vector3 errorOffsetSingleField = new Vector3(70f, 70f, 0f);

	public NativeEditBox InputEmailUsername;
	public NativeEditBox InputPassword;

	public FormValidationWithEvents FormValidation;

	protected override void Awake()
	{
		base.Awake();

		ProfileManager.OnAuthenticationResponse += HandleAuthenticationResponse;

		this.InputEmailUsername.SetFocus(true);
	}

	/// <summary>
	/// The handler is removed here because the event is static and would otherwise keep calling
	/// into this destroyed page.
	/// </summary>
	protected override void OnDestroy()
	{
		ProfileManager.OnAuthenticationResponse -= HandleAuthenticationResponse;

		base.OnDestroy();
	}

	public void OnEmailUsernameEntered()
	{
		this.InputPassword.SetFocus(true);
	}

	public void OnLogInButtonClicked()
	{
		if (string.IsNullOrEmpty(this.InputEmailUsername.InputField.text))
		{
			// FormValidation serves both fields, so its target field is reassigned before every
			// error or validation.
			this.FormValidation.field = this.InputEmailUsername.InputField;
			this.FormValidation.ShowError(this.errorOffsetMultiField, "You need to enter a email/username.", true, true);
		}
		else
		{
			this.FormValidation.field = this.InputPassword.InputField;

			if (this.FormValidation.ValidateInput(global::FormValidation.ValidationType.ValidPassword, true, "You have to enter a password"))
			{
				GenericWaitingScreen.StartWaiting(null, "Signing in...", interactable:false);
				
				this.Invoke(0.5f, delegate
				{
					ProfileManager.Instance.LogIn(this.InputEmailUsername.text, this.InputPassword.text, OnLoginFinished);
				});
			}
		}
	}

	private void OnLoginFinished(bool aSignalled)
	{
		// A false result leaves the page open; any error message comes from
		// HandleAuthenticationResponse instead.
		if (!aSignalled)
		{
			return;
		}

		Close();
		AuthStartUpMenuPage.ShowNextAuthScreen();
	}

	public void OnForgotPassLinkClicked()
	{
		// The typed text is passed to the forgot-password page only if it is a valid email; a
		// username is not carried over.
		if (global::FormValidation.ValidateInput(this.InputEmailUsername.InputField, global::FormValidation.ValidationType.ValidEmail, false))
		{
			AuthForgotPassMenuPage.Show(this.InputEmailUsername.text);
		}
		else
		{
			SimpleMenuPage<AuthForgotPassMenuPage>.Show();
		}

		Hook.TrackForgotPassPage();
	}

	private void HandleAuthenticationResponse(HttpResponse aResponse)
	{
		if (!aResponse.IsSuccess)
		{
			switch (aResponse.Status)
			{
				case 406:
					this.FormValidation.field = this.InputEmailUsername.InputField;
					this.FormValidation.ShowError(this.errorOffsetSingleField, "This email have been reserved for GuitarBots user, please use the same password to log in.", true, false);
					break;
				case 402:
					GenericErrorPopup.Show("Your account has been blocked for violating our Terms of Service by using illegal version of the app.\n For more information please visit Privaren Helpcenter.");
					break;
				default:
					// Any other failure clears the password and attaches the error to the password
					// field.
					this.InputPassword.text = string.Empty;
					this.FormValidation.field = this.InputPassword.InputField;
					this.FormValidation.ShowError(this.errorOffsetSingleField, "Failed to log in. Please check your username/email or password.", true, false);
					break;
			}
		}
	}
}
