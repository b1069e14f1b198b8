/*
 * Start screen of the auth flow and the router between its pages. On start it plays the jingle
 * once per process. It then treats stored cookies for the API address as a session and tries to
 * log in silently. Without cookies, or if that log-in fails, it reveals the buttons, scrolling
 * content and video background. ShowNextAuthScreen is called by each auth page after it closes and
 * opens the first unfinished step.
 */
using BestHTTP.Cookies;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class AuthStartUpMenuPage : SimpleMenuPage<AuthStartUpMenuPage>
{
	private const float AnimationStartDelay = 0.2f;
	/// <summary>
	/// Static, so the jingle plays only on the first opening; later openings also skip the content
	/// fade-in.
	/// </summary>
	private static bool audioClipPlayed;

	public AnimationSequence ButtonAnimation;
	public AutoScrollingSnappingScrollView SnappingScrollView;
	public GameObject VideoBackground;
	private NativeAudioClip audioClip;
	private bool contentShown;
	
	protected override void Awake()
	{
		base.Awake();

		BaseGame.IsFirstTimePlay = false;
	}

	protected virtual void Start()
	{
		if (audioClipPlayed)
		{
			ContentAnimator.FadeInDuration = 0f;
		}
		else
		{
			audioClip = AudioEngine.Instance.CreateClip(SoundEffectPlayer.SoundEffect.StartJingle);
			audioClip.Play();
			audioClipPlayed = true;
		}

		TryLoginUser();
	}

	protected override void OnDestroy()
	{
		if (audioClip != null)
		{
			MainThreadDispatcher.StartUpdateMicroCoroutine(DisposeAudioClip(audioClip));
			audioClip = null;
		}
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// Waits for playback to end before disposing, so destroying the page does not cut the jingle
	/// off.
	/// </summary>
	private static IEnumerator DisposeAudioClip(NativeAudioClip audioClip)
	{
		while (audioClip.IsPlaying)
		{
			yield return null;
		}

		audioClip.Dispose();
	}

	protected override void Open()
	{
		InitialMenuPage.Hide();

		base.Open();

		// Content stays hidden until ShowContent, so nothing appears while a silent log-in is
		// being tried.
		ContentAnimator.Hide();
	}

	private void TryLoginUser()
	{
		var cookies = CookieJar.Get(new Uri(BaseGame.ApiAddress));
		var isLoggedIn = cookies != null && cookies.Count > 0;

		if (isLoggedIn)
		{
			ProfileManager.Instance.LogInExistingUser(OnLogin);
		}
		else
		{
			ShowContent();
		}
	}

	public virtual void ShowContent()
	{
		contentShown = true;
		ContentAnimator.Show();
		ButtonAnimation.PlayAnimationSequence();
		SnappingScrollView.StartScrolling();

		var videoBackground = Instantiate(VideoBackground);
		videoBackground.transform.SetParent(transform, false);
		// Sibling index 0 renders the video behind the page's other children.
		videoBackground.transform.SetSiblingIndex(0);

		Hook.TrackTopPage();
	}

	private void OnLogin(bool aSignalled)
	{
		if (aSignalled)
		{
			GenericWaitingScreen.StopWaiting(gameObject);
			ShowNextAuthScreen();
			Close();
		}
		else if (!contentShown)
		{
			ShowContent();
		}
	}

	public static void ShowNextAuthScreen()
	{
		var currentProfile = ProfileManager.Instance.Current;

		// Order matters: a missing username first, then the attribution question on a first
		// session, then instrument choice, otherwise first play.
		if (string.IsNullOrEmpty(currentProfile.Username))
		{
			SimpleMenuPage<AuthSetUsernameMenuPage>.Show();
		}
		else if (Hook.FirstSession && !AuthAttributionMenuPage.Attributed && RemoteConfig.AttributionQuestion.IsEnabled)
		{
			SimpleMenuPage<AuthAttributionMenuPage>.Show();
		}
		else if (ProfileManager.CurrentInstrument == Instrument.Undefined)
		{
			SimpleMenuPage<OnboardingInstrumentMenuPage>.Show();
		}
		else
		{
			AdaptiveOnboarding.FirstPlay();
		}
	}

	public void OnFacebookLogInButtonClick()
	{
		Hook.TrackFbLoginStart();
		ProfileManager.Instance.FacebookLogIn(OnLogin);
	}

	public void OnLogInButtonClick()
	{
		Hook.TrackGetLoginStart();
		SimpleMenuPage<AuthLogInMenuPage>.Show();
	}

	public void OnCreateAccountButtonClick()
	{
		Hook.TrackCreateAccountStart();
		SimpleMenuPage<AuthSignUpMenuPage>.Show();
	}
}
