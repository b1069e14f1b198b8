/*
 * Handles account creation. It checks the e-mail, password and username in that order and focuses
 * the first field that fails, then signs up through the base class. A Facebook link and a sign-up
 * both end by calling OnCompleteCallback and hiding the page; sign-up first reloads the profile
 * behind a waiting screen.
 */
using UnityEngine.UI;

public class CreateAccountMenuPage : AuthSignUpMenuBase<CreateAccountMenuPage>
{
	public void SignupButtonClicked()
	{
		if (!ValidateEmailInput())
		{
			EmailInput.SetFocus(true);
			return;
		}

		if (!ValidatePasswordInput())
		{
			PasswordInput.SetFocus(true);
			return;
		}

		if (!ValidateUsernameInput())
		{
			UsernameInput.SetFocus(true);
			return;
		}

		SignUp();
	}

	public void FacebookButtonClicked()
	{
		ProfileManager.Instance.LinkProvider(Networking.OAuthManager.AccessProvider.Facebook, OnLinkComplete);
	}

	void OnLinkComplete(bool success, int errorCode)
	{
		if (success)
		{
			// With no callback set, a successful link records nothing and leaves the page open.
			if (OnCompleteCallback != null)
			{
				AnalyticsManager.RecordSignupSuccessful("link");
				OnCompleteCallback();
				Hide();
			}
		}
		else
		{
			UnityEngine.Debug.LogErrorFormat("Error while linking dummy account with FB ({0})", errorCode);

			// Error code 0 is only logged. A 409 or 403 shows "already in use", and any other code
			// asks the user to retry.
			if (errorCode != 0)
			{
				var reason = errorCode == 409 || errorCode == 403 ? "Your profile is already in use." : "Please try again.";
				GenericErrorPopup.Show("Failed to connect with Facebook. " + reason, null);
			}
		}
	}

	protected override void OnLoginOrSignup(ApiResponse result)
	{
		if (!result.IsSuccess)
		{
			HandleAuthenticationResponse(result);
			return;
		}

		AnalyticsManager.RecordSignupSuccessful("signup");
		GenericWaitingScreen.StartWaiting(text: "Applying changes...");
		ProfileManager.Instance.ReloadProfile(OnProfileReload);
	}

	void OnProfileReload(bool success, int errorCode)
	{
		// The waiting screen is stopped before either outcome, so the error popup is not covered
		// by it.
		GenericWaitingScreen.StopWaiting();

		if (!success)
		{
			UnityEngine.Debug.LogErrorFormat("Error reloading account after updating ({0})", errorCode);
			GenericErrorPopup.Show("Failed to update your account. Please try again.", null);
		}
		else if (OnCompleteCallback != null)
		{
			OnCompleteCallback();
			Hide();
		}
	}
}
