using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Fills the shared ad popup with one AdContent, an optional teacher sign-up button and a premium
/// offer, and holds the dismiss buttons back until any ad audio has played.
/// </summary>
public class AdvertisementUI : AdvertisementBackground 
{
	public Text titleText;
	public Text bodyText;
	public Button goPremiumButton;
	public Button continuePlayingButton;
	public Button musicTeacherButton;

	public Text musicTeacherButtonText;
	public Text goPremiumButtonText;

	public RawImage downloadedIconTexture;

	public override void ShowAdContent(AdContent adContentObject, bool teacherMode = false)
	{
		// While an ad is showing, a further call is ignored until currentAdContent is null again.
		if (currentAdContent != null) {
			return;
		}

		currentAdContent = adContentObject;

		titleText.text = currentAdContent.TitleText;
		// Square brackets in the ad body become angle brackets so the text can carry rich-text
		// tags, e.g. "[b]Hi[/b]" becomes "<b>Hi</b>".
		string bodyTextString = currentAdContent.BodyText.Replace ('[', '<').Replace (']', '>');
		bodyText.text = bodyTextString;

		bool showMusicTeacherButton;

		if (FeatureFlags.TeacherDashboard.IsEnabled)
		{
			showMusicTeacherButton = currentAdContent.TeacherButton && !TeacherProfileManager.Instance.IsTeacher;
		}
		else
		{
			showMusicTeacherButton = currentAdContent.TeacherButton && ProfileManager.Instance.Current.IsTeacher == Profile.Choice.Ask;
			// warn the user they can teach
			if (showMusicTeacherButton)
			{
				// Counts teacher offers per profile id. Showings 1 to 3 display the button; on the
				// fourth the choice is set to Ignored and the button stays hidden.
				int num = PlayerPrefs.GetInt("isTeacherAd_" + ProfileManager.Instance.Current.Id, 0);
				num++;
				PlayerPrefs.SetInt("isTeacherAd_" + ProfileManager.Instance.Current.Id, num);
				if (num > 3)
				{
					ProfileManager.Instance.SetIsTeacher(Profile.Choice.Ignored);
					showMusicTeacherButton = false;
				}
			}
		}
		musicTeacherButton.gameObject.SetActive(showMusicTeacherButton);

		if (RateAppPopup.ShouldShowRateAppPopup())
		{
			goPremiumButtonText.text = "Try premium free for " + RateAppPopup.FreeTrialDurationString();
		}

		// Teacher mode never offers premium.
		goPremiumButton.gameObject.SetActive(!teacherMode);

		// Hide the pianokeys while the ad is going on. The pianokeys are displayed at a higher sorting
		// order than the ad content, so the ad just gets put under the pianokeys by default.
		PianoKeysUI.SetVisibleIfExists(false);

		showAdCoroutine = CoroutineRunner.Instance.StartCoroutine(this.ShowAdCoroutine(teacherMode));
	}

	protected override IEnumerator ShowAdCoroutine(bool teacherMode = false)
	{
		// In development mode the dismiss buttons are shown right away, so developers can close ads without restarting the app
		bool isDevelopmentMode = OptionsBase.DevelopmentMode;
		// teacherMode goes in as goPremiumActive, so teacher mode gets continuePlayingButton and
		// other ads get dismissAdButton.
		SetDismissButtonsActivity (isDevelopmentMode, teacherMode);

		// Update the label so that the users don't get confused when clicking back.
		continueLessonInTimeLabel.gameObject.SetActive (false);

		// Images must be loaded before the background and icon textures are read below.
		if (!currentAdContent.AreImagesLoaded ()) {
			yield return CoroutineRunner.Instance.StartCoroutine (currentAdContent.LoadImages ());
		}

		Analytics.LogEvent ("Ad Opened", "Shop", string.Empty, null, false, true);
		Analytics.NotifyPlayHavenPreContent ("Ad", null);

		ProfileManager.Instance.Current.AdWasShown = true;

		SetBackgroundTexture ();

		downloadedIconTexture.texture = currentAdContent.IconImageTexture;
		if(currentAdContent.IconImageTexture != null)
		{
			// The icon is drawn at half its pixel size, e.g. a 256x128 texture gets a 128x64 rect.
			downloadedIconTexture.rectTransform.sizeDelta = new Vector2(currentAdContent.IconImageTexture.width / 2f, currentAdContent.IconImageTexture.height / 2f);
		}
		downloadedFader.Show();
		downloadedIconTexture.gameObject.SetActive(currentAdContent.IconImageTexture != null && !AdLessonController.Instance.NoFeedbackToUser);

		NativeAudioClip clip = currentAdContent.AdAudioClip;
		if(clip != null)
		{
			clip.Play (1, false);
			// Outside development mode the dismiss buttons stay hidden until the clip ends.
			yield return WaitForClipToEnd( clip );
		}

		// Display the buttons once the audio has finished, or right away if there is no audio.
		SetDismissButtonsActivity(true, teacherMode);
	}

	/// <summary>
	/// When continueActive is false both buttons are hidden; otherwise exactly one shows, chosen by
	/// goPremiumActive.
	/// </summary>
	private void SetDismissButtonsActivity(bool continueActive, bool goPremiumActive)
	{
		if( continueActive )
		{
			continuePlayingButton.gameObject.SetActive (goPremiumActive);
			dismissAdButton.gameObject.SetActive(!goPremiumActive);
		} else
		{
			continuePlayingButton.gameObject.SetActive (false);
			dismissAdButton.gameObject.SetActive(false);
		}
	}

	public void UserPressedGoPremiumButton()
	{
		Analytics.LogEvent("Shop Entered Thru Ads", "Shop");
		TimedPurchaseManager.OfferGeneralPremium(false, null);

	}

	public void AddEmailMenuClosed(string menuName)
	{
		// Only proceed if the AddTeacherEmailMenu was closed.
		if (menuName != "AddTeacherEmailMenu")
		{
			return;
		}
		// Unsubscribes only once the email menu itself closes, so other menus closing first leave
		// the handler in place.
		PrivarenMenuManager.OnMenuClosed -= AddEmailMenuClosed;

		Profile profile = ProfileManager.Instance.Current;
		// Confirm menu was closed with an email address added, not cancelled
		if (!String.IsNullOrEmpty(profile.Email))
		{
			SetIsTeacher();
		}
	}

	public void UserPressedMusicTeacherButton()
	{
		if (FeatureFlags.TeacherDashboard.IsEnabled)
		{
			musicTeacherButton.gameObject.SetActive(false);
			SimpleMenuPage<TeacherEnrollmentForm>.Show ();
		}
		else
		{

			Profile profile = ProfileManager.Instance.Current;
			if (profile == null || profile.IsTeacher != Profile.Choice.Ask)
			{
				// Only users whose teacher status is still undecided should be here,
				// so declined or registered teachers do not get asked again.
				return;
			}

			if (String.IsNullOrEmpty(profile.Email))
			{
				// Add a menu to collect email addresses
				PrivarenMenuManager.OnMenuClosed += AddEmailMenuClosed;
				PrivarenMenuManager.OpenMenu("AddTeacherEmailMenu");
			}
            else
			{
				SetIsTeacher();
			}
		}

	}

	private void SetIsTeacher()
	{
		// Notify on the UI that the user is now a registered teacher for the remaining ads    
		musicTeacherButtonText.text = "Thanks! You'll receive\nan email soon";
		ProfileManager.Instance.SetIsTeacher(Profile.Choice.Yes);
	}
}
