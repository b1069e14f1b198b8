/*
 * Shared base for sign-up pages, generic over the concrete page type so the static Show and Hide
 * reach that page's singleton. SignUp updates the current profile when one exists; otherwise it
 * tries a login with the entered email and password. If that login fails with a status not handled
 * explicitly, the same details are sent as a new signup. The state field records which request is
 * in flight, and every reply comes back through OnLoginOrSignup.
 */
using System;
using UnityEngine;

public class AuthSignUpMenuBase<T> : AnimatedMenuPage<T> where T : AuthSignUpMenuBase<T>
{
	protected enum SignUpState
	{
		Login,
		Signup,
		Update
	}

	private const int EmailPageIndex = 0;

	private const int PasswordPageIndex = 1;

	private const int UsernamePageIndex = 2;

	public FormValidationWithEvents EmailValidation;

	public FormValidationWithEvents PasswordValidation;

	public FormValidationWithEvents UsernameValidation;

	public NativeEditBox EmailInput;

	public NativeEditBox PasswordInput;

	public NativeEditBox UsernameInput;

	protected Action OnCompleteCallback;

	private AuthSignUpMenuBase<T>.SignUpState state;

	public static void Show(Action onCompleteCallback = null)
	{
		MenuPage<T>.CreateInstance(null);
		MenuPage<T>.Instance.Open(onCompleteCallback);
	}

	public static void Hide()
	{
		if (MenuPage<T>.Instance == null)
		{
			return;
		}
		MenuPage<T>.Instance.Close();
	}

	protected void Open(Action onCompleteCallback)
	{
		this.OnCompleteCallback = onCompleteCallback;
		// The callback is stored before opening, so it is in place when a later reply completes
		// the flow.
		base.Open();
	}

	protected virtual void Start()
	{
		this.EmailInput.SetFocus(true);
	}

	protected bool ValidateEmailInput()
	{
		string nonValidMessage = string.Format("You have to enter a valid email address", new object[0]);
		return this.EmailValidation.ValidateInput(FormValidation.Validation.ValidEmail, true, nonValidMessage, true, true);
	}

	protected bool ValidatePasswordInput()
	{
		string nonValidMessage = string.Format("You have to enter a valid password (at least {0} characters)", 4);
		return this.PasswordValidation.ValidateInput(FormValidation.Validation.ValidNewPassword, true, nonValidMessage, true, true);
	}

	protected bool ValidateUsernameInput()
	{
		string nonValidMessage = string.Format("You have to enter a valid username (max {0} characters, no @)", 32);
		return this.UsernameValidation.ValidateInput(FormValidation.Validation.ValidUsername, true, nonValidMessage, true, true);
	}

	protected void SignUp()
	{
		GenericWaitingScreen.StartWaiting(null, "Signing Up...", false, null);
		if (SingletonBehaviour<ProfileManager>.Instance.Current != null)
		{
			this.state = AuthSignUpMenuBase<T>.SignUpState.Update;
			SingletonBehaviour<ProfileManager>.Instance.UpdateDummyProfile(this.EmailInput.text.Trim(), this.UsernameInput.text.Trim(), this.PasswordInput.text, new Action<ApiResponse>(this.OnLoginOrSignup));
		}
		else
		{
			this.state = AuthSignUpMenuBase<T>.SignUpState.Login;
			SingletonBehaviour<ProfileManager>.Instance.LogIn(this.EmailInput.text.Trim(), this.PasswordInput.text, new Action<ApiResponse>(this.OnLoginOrSignup));
		}
	}

	protected virtual void OnLoginOrSignup(ApiResponse response)
	{
		if (!response.IsSuccess)
		{
			this.HandleAuthenticationResponse(response);
			return;
		}
		this.Close();
		// This event is sent only when the first login attempt succeeded, meaning the entered
		// details matched an existing account.
		if (this.state == AuthSignUpMenuBase<T>.SignUpState.Login)
		{
			AnalyticsService.LogEvent("Logged In Through Sign Up", null, true, true);
		}
		// The callback, if any, runs after the page has closed.
		if (this.OnCompleteCallback != null)
		{
			this.OnCompleteCallback();
		}
	}

	protected virtual void ShowEmailError(string message)
	{
		this.EmailValidation.ShowError(message);
		this.EmailInput.SetFocus(true);
		this.ForceShowFields();
	}

	protected virtual void ShowUsernameError(string message)
	{
		this.UsernameValidation.ShowError(message);
		this.UsernameInput.SetFocus(true);
		this.ForceShowFields();
	}

	/// <summary>
	/// Forces all three inputs visible through their NativeEditHider components. Both error helpers
	/// call this after showing their message.
	/// </summary>
	protected void ForceShowFields()
	{
		this.UsernameInput.GetComponent<NativeEditHider>().ForceVisibility(true);
		this.EmailInput.GetComponent<NativeEditHider>().ForceVisibility(true);
		this.PasswordInput.GetComponent<NativeEditHider>().ForceVisibility(true);
	}

	protected void HandleAuthenticationResponse(ApiResponse response)
	{
		GenericWaitingScreen.StopWaiting(null);
		// An aborted request ends silently, with the waiting screen already stopped.
		if (response.IsAborted)
		{
			return;
		}
		switch (response.Status)
		{
		// For 400 and 409 the body text decides the field: if it mentions "username" the username
		// input shows the error, otherwise the email input does.
		case 400:
			if (response.StringResponse.Contains("username"))
			{
				this.ShowUsernameError("Please enter a valid username");
			}
			else
			{
				this.ShowEmailError("Please enter a valid email address");
			}
			return;
		case 402:
			GenericErrorPopup.Show("Your account has been blocked for violating our Terms of Service by using illegal version of the app.\n For more information please visit Privaren Helpcenter.", null);
			return;
		case 406:
			this.ShowUsernameError("This email have been reserved for GuitarBots user, please use the same password to login.");
			return;
		case 409:
			if (response.StringResponse.Contains("username"))
			{
				this.ShowUsernameError("This username is already in use, please choose a different one.");
			}
			else
			{
				this.ShowEmailError("This email is already in use, please choose a different one.");
			}
			return;
		}
		// Statuses not matched above end up here. A failed login falls back to signup with the
		// same email, username and password, and the state switches so that a second failure
		// reports an error instead of looping. 400 and 409 return above even during the login
		// step, so they never reach this fallback.
		if (this.state == AuthSignUpMenuBase<T>.SignUpState.Login)
		{
			SingletonBehaviour<ProfileManager>.Instance.SignupWithUserPass(this.EmailInput.text.Trim(), this.UsernameInput.text.Trim(), this.PasswordInput.text, new Action<ApiResponse>(this.OnLoginOrSignup));
			this.state = AuthSignUpMenuBase<T>.SignUpState.Signup;
			GenericWaitingScreen.StartWaiting(null, "Signing Up...", false, null);
		}
		else if (this.state == AuthSignUpMenuBase<T>.SignUpState.Signup)
		{
			Debug.LogError("Error creating an account: " + response);
			GenericErrorPopup.Show("Failed to register. Please try again.", null);
		}
		else if (this.state == AuthSignUpMenuBase<T>.SignUpState.Update)
		{
			GenericWaitingScreen.StopWaiting(null);
			Debug.LogError("Error updating account: " + response);
			GenericErrorPopup.Show("Failed to update your account. Please try again.", null);
		}
	}
}
