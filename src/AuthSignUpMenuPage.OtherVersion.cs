/*
 * Sign-up wizard spread across three pages of a snapping scroll view: email, password and
 * username. Each Entered handler validates its page and either moves forward or refocuses the same
 * field, and back steps one page at a time. Submitting first tries to log in with the email and
 * password. Only when that attempt fails with an unhandled status does
 * HandleAuthenticationResponse start a real sign-up, using state to tell which attempt a response
 * belongs to. Errors tied to a field scroll back to that field's page.
 */
using System;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class AuthSignUpMenuPage : SimpleMenuPage<AuthSignUpMenuPage>
{
	private const int EmailPageIndex = 0;
	private const int PasswordPageIndex = 1;
	private const int UsernamePageIndex = 2;

	/// <summary>
	/// Login means the current request is the initial log-in attempt; Signup means the
	/// account-creation request has been sent.
	/// </summary>
	private enum SignupState
	{
		Login,
		Signup
	}

	public FormValidationWithEvents EmailValidation;
	public FormValidationWithEvents PasswordValidation;
	public FormValidationWithEvents UsernameValidation;

	public NativeEditBox EmailInput;
	public NativeEditBox PasswordInput;
	public NativeEditBox UsernameInput;

	public TransformSnappingScrollView SnappingScrollView;
	public GenericProgressIndicator ProgressIndicator;

	private SignupState state;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ProfileManager.OnAuthenticationResponse -= HandleAuthenticationResponse;
		SnappingScrollView.CurrentPageChanged -= UpdateProgressBar;
	}

	/// <summary>
	/// The progress bar is drawn once here because the CurrentPageChanged handler is attached only
	/// afterwards.
	/// </summary>
	void Start()
	{
		EmailInput.SetFocus(true);
		ProfileManager.OnAuthenticationResponse += HandleAuthenticationResponse;
		UpdateProgressBar(SnappingScrollView, EventArgs.Empty);
		SnappingScrollView.CurrentPageChanged += UpdateProgressBar;
	}

	private void UpdateProgressBar(object sender, EventArgs e)
	{
		var snappingScrollView = (TransformSnappingScrollView)sender;
		// CurrentPage is zero-based, so the first of three pages shows as 1 of 3.
		var progress = snappingScrollView.CurrentPage + 1;
		ProgressIndicator.SetProgressXOfY(progress, snappingScrollView.ItemCount);
	}

	public override void OnBackPressed()
	{
		// On the email page, back leaves the wizard; on later pages it steps back one page.
		if (SnappingScrollView.CurrentPage == EmailPageIndex)
		{
			base.OnBackPressed();
			return;
		}

		// Focus is chosen before scrolling because ActivatePreviousInput reads the page that is
		// still current.
		ActivatePreviousInput();
		GoToPreviousPage();
	}

	private void ActivatePreviousInput()
	{
		switch (SnappingScrollView.CurrentPage)
		{
			case PasswordPageIndex:
				EmailInput.SetFocus(true);
				break;
			case UsernamePageIndex:
				PasswordInput.SetFocus(true);
				break;
		}
	}

	private void GoToPreviousPage()
	{
		SnappingScrollView.OnLeftClicked();
	}

	private void GoToNextPage()
	{
		SnappingScrollView.OnRightClicked();
	}

	public void OnEmailEntered()
	{
		if (ValidateEmailInput())
		{
			GoToNextPage();
			PasswordInput.SetFocus(true);
		}
		else
		{
			EmailInput.SetFocus(true);
		}
	}

	private bool ValidateEmailInput()
	{
		return this.EmailValidation.ValidateInput(FormValidation.ValidationType.ValidEmail, true, "You have to enter a valid email address");
	}

	public void OnPasswordEntered()
	{
		if (ValidatePasswordInput())
		{
			GoToNextPage();
			UsernameInput.SetFocus(true);
		}
		else
		{
			PasswordInput.SetFocus(true);
		}
	}

	private bool ValidatePasswordInput()
	{
		return this.PasswordValidation.ValidateInput(FormValidation.ValidationType.ValidNewPassword, true, string.Format("You have to enter a valid password (at least {0} characters)", 4));
	}

	public void OnUsernameEntered()
	{
		if (ValidateUsernameInput())
		{
			SignUp();
		}
		else
		{
			UsernameInput.SetFocus(true);
		}
	}

	private bool ValidateUsernameInput()
	{
		return this.UsernameValidation.ValidateInput(FormValidation.ValidationType.ValidUsername, true, string.Format("You have to enter a correct username (max {0} characters, no @)", 32));
	}

	private void SignUp()
	{
		GenericWaitingScreen.StartWaiting(null, "Loading...", interactable: false);
		GenericWaitingScreen.StartWaiting(null, "Signing Up...", interactable:false);

		// If an account with these credentials already exists, it is logged in instead of being
		// created.
		state = SignupState.Login;

		this.Invoke(0.5f, delegate
		{
			ProfileManager.Instance.LogIn(EmailInput.text, PasswordInput.text, OnLoginOrSignup);
		});
	}

	private void OnLoginOrSignup(bool aSignalled)
	{
		if (!aSignalled)
		{
			return;
		}

		// Reached after either a successful log-in or a successful sign-up; only the log-in path
		// is tracked as an analytics event.
		Close();

		if (state == SignupState.Login)
		{
			AnalyticsManager.TrackEvent("Logged In Through Sign Up", "Login", string.Empty, null, true, true);
		}

		AuthStartUpMenuPage.ShowNextAuthScreen();
	}

	private void ShowEmailError(string err)
	{
		EmailValidation.ShowError(err);
		SnappingScrollView.NavigateToPage(EmailPageIndex, true);
		EmailInput.SetFocus(true);
	}

	private void ShowUsernameError(string err)
	{
		UsernameValidation.ShowError(err);
		SnappingScrollView.NavigateToPage(UsernamePageIndex, true);
		UsernameInput.SetFocus(true);
	}

	private void HandleAuthenticationResponse(HttpResponse response)
	{
		if (!response.IsSuccess)
		{
			switch (response.Status)
			{
				case 409:
					// The response body is searched for "username" to decide which page the
					// conflict belongs to; anything else is shown on the email page.
					if (response.StringResponse.Contains("username"))
					{
						ShowUsernameError("This username is already in use, please choose a different one.");
					}
					else
					{
						ShowEmailError("This email is already in use, please choose a different one.");
					}
					break;
				case 400:
					if (response.StringResponse.Contains("username"))
					{
						ShowUsernameError("Please enter a valid username");
					}
					else
					{
						ShowEmailError("Please enter a valid email address");
					}
					break;
				case 406:
					ShowUsernameError("This email have been reserved for GuitarBots user, please use the same password to login.");
					break;
				case 402:
					GenericErrorPopup.Show("Your account has been blocked for violating our Terms of Service by using illegal version of the app.\n For more information please visit Privaren Helpcenter.");
					break;
				default:
					// A generic failure of the log-in attempt leads to the sign-up call; a generic
					// failure during sign-up ends with an error popup.
					if (state == SignupState.Login)
					{
						ProfileManager.Instance.SignUp(EmailInput.text, UsernameInput.text, PasswordInput.text, OnLoginOrSignup);
						state = SignupState.Signup;
						GenericWaitingScreen.StartWaiting(null, "Signing Up...", interactable: false);
					}
					else if (state == SignupState.Signup)
					{
						Debug.LogError("Error creating an account: " + response);
						GenericErrorPopup.Show("Failed to register. Please try again.");
					}
					break;
			}
		}
	}
}
