/*
 * Loading page shown at startup. It appears instantly, fades out over 0.3 seconds and exposes a
 * settable loading label. Each Show creates and opens the page, then resets two static session
 * flags.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren;

[RequireComponent(typeof(CanvasGroup))]
public class InitialMenuPage : InterpolatedMenuPage<InitialMenuPage>
{
	public Text LoadingText;

	private CanvasGroup canvasGroup;

	public override float FadeInDuration => 0f;

	public override float FadeOutDuration => 0.3f;

	protected override void Awake()
	{
		base.Awake();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public static void Show()
	{
		MenuPage<InitialMenuPage>.CreateInstance();
		MenuPage<InitialMenuPage>.Instance.Open();
		CleanUpStaticVariables();
	}

	public static void Hide()
	{
		// Does nothing when no instance exists, so it can be called before Show or after the page
		// is gone.
		if (!(MenuPage<InitialMenuPage>.Instance == null))
		{
			MenuPage<InitialMenuPage>.Instance.Close();
		}
	}

	public void SetLoadingText(string text)
	{
		LoadingText.text = text;
	}

	private static void CleanUpStaticVariables()
	{
		AnalyticsManager.FirstSession = false;
		AuthAttributionMenuPage.Attributed = false;
	}

	private void Update()
	{
		// Runs every frame with assert enabled, passing the CanvasGroup cached in Awake.
		InteractionSettingsTest.LogEveryNthFrame(canvasGroup, assert: true);
	}
}
