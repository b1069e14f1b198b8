using System;
using UnityEngine;

/// <summary>
/// Handles the email nagging menu page after registration.
/// </summary>
public class AuthAddEmailMenuPage : SimpleMenuPage<AuthAddEmailMenuPage>
{
	public NativeEditBox InputEmail;
	public UnityEngine.UI.Button ButtonAddEmail;
	public FormValidationWithEvents FormValidation;
	private Action callback;

	public static void Show(Action theCallback)
	{
		CreateInstance();
		Instance.Open();
		// Set after Open, so a Close during Open runs without a callback.
		Instance.callback = theCallback;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Sent once per page instance, from Awake.
		RegistrationAnalytics.SetEmailOpened();
		
		// Open the email input field directly.
		InputEmail.SetFocus(true);
	}

	protected override void Close()
	{
		base.Close();

		if(callback != null)
		{
			callback();
		}
	}
	
	/// <summary>
	/// Called when Email Add button is clicked. 
	/// </summary>
	public void OnEmailAddButtonClicked()
	{
		if (FormValidation.ValidateInput(global::FormValidation.ValidationType.ValidEmail, true, "You have to enter a valid email address"))
		{
			var request = new ServerRequest("/profile/update", BestHTTP.HTTPMethods.Post, null, true);
			request.AddField("email", InputEmail.text);

			request.Execute(PostAddEmailFinished);

			// An open ShopMenuPage marks the upgrade flow, which changes this text and where back
			// and success navigate.
			var progressString = MenuPage<ShopMenuPage>.Instance != null ? "Saving profile..." : "Creating profile...";
			GenericWaitingScreen.StartWaiting(null, progressString, true, false, null);
		}
	}
	
	/// <summary>
	/// When user clicks back button when nagging for email, ask for confirmation first.
	/// </summary>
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

	/// <summary>
	/// Called when the backend responds to our email saving step.
	/// </summary>
	void PostAddEmailFinished(ServerResponse response)
	{
		GenericWaitingScreen.StopWaiting();
		
		if (response.IsSuccess)
		{
			// Stored lowercased locally, while the request sent the text as typed.
			ProfileManager.Instance.Current.SetEmail(InputEmail.text.ToLower());
			
			// Close runs the callback before the next screen is shown.
			Close();

			// if we are upgrading, profile edit is still open, this will be closed, default back to that.
			if (MenuPage<ShopMenuPage>.Instance != null) 
			{
				UpgradeFlow.ReturnToProfileEdit();
			}
			else 
			{
				AuthStartUpMenuPage.ShowNextAuthScreen();
			}
		}
		else 
		{
			// 409 means the email is taken, 400 and 405 count as invalid input, and anything else
			// gets a popup and a log entry.
			switch ((System.Net.HttpStatusCode) response.Status)
			{
			case System.Net.HttpStatusCode.Conflict:
				FormValidation.ShowError("This email is already registered");
				break;			

			case System.Net.HttpStatusCode.BadRequest:
			case System.Net.HttpStatusCode.MethodNotAllowed:
				FormValidation.ShowError("Please enter a valid email address");
				break;
					
			default:
				GenericErrorPopup.Show("An error occurred. Please try again later.");
				Debug.LogError("HTTP request error: " + response);
				break;				
			}		
		}
	}
}
