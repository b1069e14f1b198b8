/*
 * Runs the first authentication screen. Start plays the start jingle once per process, shows the
 * loading page and, if any cookies are stored for the API address, logs in with them. On success
 * it hides the loading page, moves on to the next auth screen and closes itself. On failure, or
 * when there are no cookies, it reveals the carousel content and a video background. The buttons
 * start a Facebook, device, e-mail log-in or sign-up flow, and every path feeds back into OnLogin
 * or ShowNextAuthScreen.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using BestHTTP.Cookies;

public class AuthStartUpMenuPage : SimpleMenuPage<AuthStartUpMenuPage>
{
	public AutoScrollingSnappingScrollView SnappingScrollView;
	public GameObject VideoBackground;
	public GameObject UnityVideoBackground;
	public GameObject PlayNowButton;
	public GameObject SignupButton;
	[SerializeField] Text carouselText1;

	NativeAudioClip audioClip;
	bool contentShown;
	/// <summary>
	/// Static, so it survives the page being destroyed and created again; later instances skip both
	/// the jingle and the content fade-in.
	/// </summary>
	static bool audioClipPlayed;

	const string CarouselTextForVoice = "Works with any guitar, piano,\nkeyboard, bass, ukulele or singing voice";

	protected override void Awake()
	{
		base.Awake();

		PrivarenSettings.IsFirstTimePlay = false;

		// Exactly one of the two buttons is visible, chosen by the delayed-signup flag.
		PlayNowButton.SetActive(VariableDeclarations.Activation.DelayedSignup);
		SignupButton.SetActive(!VariableDeclarations.Activation.DelayedSignup);

		if (VariableDeclarations.Voice.AllowAccess && PlatformDefines.VoicePlatforms)
		{
			carouselText1.text = CarouselTextForVoice;
		}
	}

	protected void Start()
	{
		if (audioClipPlayed)
		{
			this.ContentAnimator.FadeInDuration = 0f;
		}
		else
		{
			audioClip = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.StartJingle);
			audioClip.Play();
			audioClipPlayed = true;
		}

		InitialMenuPage.Show();
		TryLoginUser();
	}

	protected override void OnDestroy()
	{
		if (audioClip != null)
		{
			// The clip may still be playing when the page goes away; the coroutine waits until it
			// stops before disposing it, so the jingle is not cut off.
			MainThreadDispatcher.StartUpdateMicroCoroutine(DisposeAudioClip(audioClip));
			audioClip = null;
		}

		base.OnDestroy();
	}

	static IEnumerator DisposeAudioClip(NativeAudioClip audioClip)
	{
		while (audioClip.IsPlaying)
			yield return null;

		audioClip.Dispose();
	}

	protected override void Open()
	{
		base.Open();
		// Content stays hidden until TryLoginUser decides there is nothing to log in with, or the
		// log-in fails.
		this.ContentAnimator.Hide();
	}

	void TryLoginUser()
	{
		var userCookies = CookieJar.Get(new Uri(ApiAddresses.ApiAddress));
		// Any cookie at all for the API address counts as a stored credential; the cookies'
		// contents are not checked here.
		bool hasCredential = userCookies != null && userCookies.Count > 0;
		
		if (hasCredential)
		{
			MenuPage<InitialMenuPage>.Instance.SetLoadingText("Logging in...");
			ProfileManager.Instance.LogInExistingUser(OnLogin);
		}
		else
		{
			ShowContent();
		}
	}

	void ShowContent()
	{
		InitialMenuPage.Hide();
		this.ContentAnimator.Show();
		this.SnappingScrollView.StartScrolling();

		// ShowContent can run again, for example after a failed button log-in. It then only
		// restarts the carousel and does not create a second video.
		if (contentShown)
		{
			return;
		}
		contentShown = true;

        GameObject video = Instantiate(PlatformDefines.Mobile ? VideoBackground : UnityVideoBackground);
        video.transform.SetParent(transform, false);
        // Sibling index 0 draws the video behind every other child of the page.
        video.transform.SetSiblingIndex(0);
        AnalyticsManager.LogScreenStartUpMenuOpen();
	}

	void OnLogin(bool success, int errorCode)
	{
		// Unity's overloaded equality reports a destroyed object as null, so a log-in reply that
		// arrives after the page is gone is ignored.
		if (this == null)
		{
			return;
		}

		if (success)
		{
			InitialMenuPage.Hide();
			ShowNextAuthScreen();
			Close();
		}
		else
		{
			ShowContent();
		}
	}

	public static void ShowNextAuthScreen()
	{
		var current = ProfileManager.Instance.Current;

		// The checks run in order and the first match wins. For example, a user who has a
		// username, is not in a first session and has no instrument gets the instrument page.
		if (string.IsNullOrEmpty(current.Username) && !ProfileManager.Instance.IsDummyProfile)
		{
			AuthSetUsernameMenuPage.Show();
		}
		else if (AnalyticsManager.FirstSession && !AuthAttributionMenuPage.Attributed && VariableDeclarations.Misc.AttributionQuestion)
		{
			AuthAttributionMenuPage.Show();
		}
		else if (ProfileManager.CurrentInstrument == Instrument.None)
		{
			OnboardingInstrumentMenuPage.Show();
		}
		else
		{
			OnboardingManager.Play();
		}
	}

	public void OnFacebookLogInButtonClick()
	{
		ProfileManager.Instance.LoginWithProvider(Networking.OAuthManager.AccessProvider.Facebook, OnLogin);
	}

	public void OnLogInButtonClick()
	{
		AnalyticsManager.LogScreenLoginMenuOpen();
		AuthLogInMenuPage.Show();
	}

	public void OnCreateAccountButtonClick()
	{
		AnalyticsManager.LogScreenSignupMenuOpen("Start");
		// The sign-up page is given ShowNextAuthScreen to call once it completes.
		AuthSignUpMenuPage.Show(ShowNextAuthScreen);
	}

	public void OnPlayNowButtonClick()
	{
		ProfileManager.Instance.LoginWithProvider(Networking.OAuthManager.AccessProvider.Device, OnLogin);
	}

	public override void OnBackPressed()
	{
		MenuManager.ShowExitQuestion();
	}
}
