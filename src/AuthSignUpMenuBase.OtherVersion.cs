/*
 * Base for sign-up pages with email, password and username fields. When no user is current, SignUp
 * first tries to log in; otherwise it updates the current account. On success, OnLoginOrSignup
 * closes the page and runs the stored completion callback. Failures go to
 * HandleAuthenticationResponse, which retries a failed login as a sign-up when its status is not
 * one of the handled cases. The state field tracks which of the three requests is in flight.
 */
using System;
using CoreScoreScene;
using UnityEngine;

public class AuthSignUpMenuBase<T> : AnimatedMenuPage<T> where T : AuthSignUpMenuBase<T>
{	
	public FormValidationWithEvents EmailValidation;
	public FormValidationWithEvents PasswordValidation;
	public FormValidationWithEvents UsernameValidation;
	public NativeEditBox EmailInput;
	public NativeEditBox PasswordInput;
	public NativeEditBox UsernameInput;

	enum State
	{
		Login,
		Signup,
		Update
	}

	protected Action OnCompleteCallback { get; private set; }
	/// <summary>
	/// Set before each request and read when its response arrives, to pick the analytics event and
	/// the error message.
	/// </summary>
	State state;

	public static void Show(Action complete = null)
	{
		CreateInstance().Open(complete);
	}

	protected void Open(Action complete)
	{
		OnCompleteCallback = complete;
		Open();
	}

	protected virtual void Start()
	{
		EmailInput.SetFocus(true);
	}

	protected bool ValidateEmailInput()
	{
		return EmailValidation.ValidateInput(FormValidation.ValidationType.ValidEmail, markAsDirty: true, message: "You have to enter a valid email address");
	}

	protected bool ValidatePasswordInput()
	{
		return PasswordValidation.ValidateInput(FormValidation.ValidationType.ValidNewPassword, markAsDirty: true, message: string.Format("You have to enter a valid password (at least {0} characters)", 4));
	}

	protected bool ValidateUsernameInput()
	{
		return UsernameValidation.ValidateInput(FormValidation.ValidationType.ValidUsername, markAsDirty: true, message: string.Format("You have to enter a valid username (max {0} characters, no @)", 32));
	}

	protected void SignUp()
	{
		GenericWaitingScreen.StartWaiting(null, "Signing Up...");

		if (UserAccount.Instance.Current == null)
		{
			// This must be set before the request, because both response handlers branch on it.
			state = State.Login;
			UserAccount.Instance.LogIn(EmailInput.text.Trim(), PasswordInput.text, OnLoginOrSignup);
		}
		else
		{
			state = State.Update;
			UserAccount.Instance.Update(EmailInput.text.Trim(), UsernameInput.text.Trim(), PasswordInput.text, OnLoginOrSignup);
		}		
	}

	protected virtual void OnLoginOrSignup(Response response)
	{
		if (!response.IsSuccess)
		{
			HandleAuthenticationResponse(response);
		}
		else
		{			
			Close();
			// Only the login path logs this event, so a success after the sign-up fallback or
			// after an update does not.
			if (state == State.Login)
			{
				Analytics.LogAuth("Logged In Through Sign Up");
			}

			if (OnCompleteCallback != null)
			{
				OnCompleteCallback();
			}
		}
	}

	protected virtual void ShowEmailError(string error)
	{
		EmailValidation.ShowError(error);
		EmailInput.SetFocus(true);
		ForceShowFields();
	}

	protected virtual void ShowUsernameError(string error)
	{
		UsernameValidation.ShowError(error);
		UsernameInput.SetFocus(true);
		ForceShowFields();
	}

	void ForceShowFields()
	{
		// Each field's hider is forced visible, so all three fields show after an error, whichever
		// one failed.
		UsernameInput.GetComponent<NativeEditHider>().ForceVisibility(true);
		EmailInput.GetComponent<NativeEditHider>().ForceVisibility(true);
		PasswordInput.GetComponent<NativeEditHider>().ForceVisibility(true);
	}

	protected void HandleAuthenticationResponse(Response response)
	{
		// The waiting screen is stopped for every failure, including aborted requests, before any
		// error is shown.
		GenericWaitingScreen.StopWaiting();

		if (response.IsAborted)
		{
			return;
		}

		switch (response.Status)
		{
			case 409:
            {
                    // A conflict whose body mentions "username" is shown on the username field;
                    // any other 409 is shown on the email field.
                    if (response.StringResponse.Contains("username"))
                    {
                        ShowUsernameError("This username is already in use, please choose a different one.");
                    }
                    else
                    {
					    ShowEmailError("This email is already in use, please choose a different one.");
                    }
			        break;
            }
			case 400:
            {
			        // The same body check splits a 400 between the username and email fields.
			        if (response.StringResponse.Contains("username"))
                    {
			            ShowUsernameError("Please enter a valid username");
                    }
			        else
			        {
                        ShowEmailError("Please enter a valid email address");
                    }
			        break;
            }
		    case 406:
		    {
                    ShowUsernameError("This email have been reserved for GuitarBots user, please use the same password to login.");
                    break;
                }
            case 402:
            {
			        GenericErrorPopup.Show("Your account has been blocked for violating our Terms of Service by using illegal version of the app.\n For more information please visit Privaren Helpcenter.");
			        break;
            }
			default:
			{
					if (state == State.Login)
					{
						// Any other status after a login attempt leads to a sign-up with the same
						// trimmed email, username and password. State then moves to Signup, and
						// the waiting screen, stopped above, is shown again. A second unhandled
						// failure then reaches the Signup branch instead of looping.
						UserAccount.Instance.Signup(EmailInput.text.Trim(), UsernameInput.text.Trim(), PasswordInput.text, OnLoginOrSignup);
						state = State.Signup;
						GenericWaitingScreen.StartWaiting(null, "Signing Up...");
					}
					else if (state == State.Signup)
					{
						Debug.LogError("Error creating an account: " + response);
						GenericErrorPopup.Show("Failed to register. Please try again.", null);
					}
					else if (state == State.Update)
					{
						GenericWaitingScreen.StopWaiting();
						Debug.LogError("Error updating account: " + response);
						GenericErrorPopup.Show("Failed to update your account. Please try again.", null);
					}

					break;
				}
		}
	}
}
