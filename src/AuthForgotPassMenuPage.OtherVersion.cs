/*
 * Sends a password-reset request for the entered email and reports the outcome. A valid email
 * starts a blocking waiting screen and a POST. The callback stops the waiting screen and then
 * shows one of three results: a confirmation popup that navigates back on OK, an inline error for
 * an unknown email, or a generic error popup.
 */
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

public class AuthForgotPassMenuPage : SimpleMenuPage<AuthForgotPassMenuPage>
{
    public NativeEditBox InputEmail;
    public Button ButtonReset;

	public FormValidationWithEvents FormValidation;

    protected override void Awake()
    {
        base.Awake();

        this.InputEmail.SetFocus(true);
    }

    public void FillInputEmail(string aEmail)
    {
        this.InputEmail.text = aEmail;
    }

    public void OnResetPasswordClick()
    {
        // The request is sent only when the field passes email validation; otherwise the validator
        // shows the given message.
        if (this.FormValidation.ValidateInput(global::FormValidation.ValidationType.ValidEmail, true, "You have to enter a valid email"))
        {
	        GenericWaitingScreen.StartWaiting(null, "Sending email...", interactable:false);
			
	        Hook.TrackForgotUsernameSent();

            var httpRequest       = new HttpRequestBuilder("/profile/password/reset/init", HTTPMethods.Post);
            httpRequest.PostField("email", this.InputEmail.text);
            httpRequest.Execute(OnResetPasswordFinished);
        }
    }

    /// <summary>
    /// Show first creates or opens the page instance, so the input field exists before the email is
    /// written into it.
    /// </summary>
    public static void Show(string email)
    {
        Show();
        MenuPage<AuthForgotPassMenuPage>.Instance.InputEmail.text = email;
    }

    private void OnResetPasswordFinished(HttpResponse response)
    {
        GenericWaitingScreen.StopWaiting(this.gameObject);

        if (response.IsSuccess)
        {
            Hook.TrackForgotUsernameSent("Email sent");

            GenericChoicePopup.Show(string.Empty, "Instructions on how to reset your password have been sent to your email", new string[] { "OK" }, (aIndex) => { OnBackPressed(); }, false);
        }
        else
        {
            var status = response.Status;

            // Every failure status is tracked as text before a message is chosen; for example, 404
            // is sent as "404".
            Hook.TrackForgotUsernameSent(status.ToString());

            switch (status)
            {
                case 404:
                    {
	                    this.FormValidation.ShowError("Email not found. Please verify your email and try again.");
                        break;
                    }
                default:
                    {
                        GenericErrorPopup.Show("Failed to send email. Please try again later.");
                        break;
                    }
            }
        }
    }
}
