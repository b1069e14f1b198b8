/*
 * Runs the sign-up page. It checks email, password and username in that order, focuses the first
 * failing field, and otherwise signs up; the page can also link a Facebook account instead. After
 * a successful sign-up it shows a waiting screen and reloads the profile, closing only if that
 * reload succeeds, while a successful link closes at once. Validation results and account creation
 * are reported to AccountAnalytics.
 */
using UnityEngine;

public class CreateAccountMenuPage : AuthSignUpMenuBase<CreateAccountMenuPage>
{
    public CreateAccountMenuPage() { }

    public void SignupButtonClicked()
    {
        // Only the first failing field is reported and focused; later fields are not checked on
        // this click.
        if (!ValidateEmailInput())
        {
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Email, false);
            EmailInput.SetFocus(true);
        }
        else if (!ValidatePasswordInput())
        {
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Password, false);
            PasswordInput.SetFocus(true);
        }
        else if (!ValidateUsernameInput())
        {
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Username, false);
            UsernameInput.SetFocus(true);
        }
        else
        {
            // All three successes are reported together, only after every field has passed.
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Email, true);
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Password, true);
            AccountAnalytics.TrackFieldValidation(AccountAnalytics.Field.Username, true);
            SignUp();
        }
    }

    public void FacebookButtonClicked()
    {
        LegacySingleton<AccountManager>.Instance.LinkProvider(AuthProvider.ProviderType.Facebook, OnLinkComplete);
    }

    private void OnLinkComplete(bool success, int statusCode)
    {
        if (!success) // Failed to link Facebook account
        {
            Debug.LogErrorFormat("Error while linking dummy account with FB ({0})", statusCode);

            // A status code of 0 is only logged, with no popup shown.
            if (statusCode != 0)
            {
                // Codes 409 and 403 both produce the already-in-use message, and any other nonzero
                // code gets a generic retry message.
                var failureReason = statusCode == 409 || statusCode == 403 ?
                                    "Your profile is already in use." : "Please try again.";
                GenericErrorPopup.Show("Failed to connect with Facebook. " + failureReason);
            }
        }
        else // Linked Facebook account
        {
            Close();
            if (OnCompleteCallback != null)
                OnCompleteCallback();

            AccountAnalytics.TrackAccountCreated("link");
        }
    }

    protected override void OnLoginOrSignup(AuthResponse response)
    {
        if (!response.IsSuccess)
        {
            HandleAuthenticationResponse(response);
        }
        else
        {
            // Account creation is recorded before the profile reload, so it is counted even if the
            // reload then fails.
            AccountAnalytics.TrackAccountCreated("signup");
            GenericWaitingScreen.StartWaiting(null, "Applying changes...");
            LegacySingleton<AccountManager>.Instance.ReloadProfile(OnProfileReload);
        }
    }

    private void OnProfileReload(bool success, int statusCode)
    {
        // The waiting screen is dismissed before either branch, so it does not stay up behind the
        // error popup.
        GenericWaitingScreen.StopWaiting();
        if (!success)
        {
            Debug.LogErrorFormat("Error reloading account after updating ({0})", statusCode);
            GenericErrorPopup.Show("Failed to update your account. Please try again.");
        }
        else
        {
            Close();
            if (OnCompleteCallback != null)
                OnCompleteCallback();
        }
    }
}
