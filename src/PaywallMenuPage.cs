/*
 * Shows a full-screen premium offer that switches between a single-instrument plan and an
 * all-instruments plan. Show creates the page, and ShowInstance sets up the layout for the source,
 * starts on the single-instrument plan and opens the page. ToggleInstrumentPlan plays an animated
 * swap that calls SetupPlanInfo while the panel is hidden, and PurchaseClicked and DetailsClicked
 * act on whichever plan isShowingAllInstruments marks. Plan backgrounds are fetched by instrument
 * key through BgCache and faded in by ShowBg at a size that covers the canvas. Close runs directly
 * or when a Subscribed notification arrives, and it releases the subscriptions and the cached
 * textures.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Privaren.Networking;
using Zenject;

public class PaywallMenuPage : AnimatedMenuPage<PaywallMenuPage>
{
	public enum PaywallSource
	{
		Onboarding,
		HardEndLesson,
		SoftEndLesson
	}

	private const int BgDownloadTimeout = 30;

	private const float AnimationDuration = 0.3f;

	private const string TitleTemplateOnboarding = "Join FREE for {0} days";

	private const string TitleTemplateStandard = "Try Premium FREE for {0} days";

	private const string YearlyPriceFormat = "Billed yearly ({0} {1})";

	private const string YearlyMonthlyPriceFormat = "Yearly plan billed monthly";

	private const string AllInstrumentsText = "Guitar, Piano, Ukulele and Bass";

	private const string AllInstrumentsTextForVoice = "Guitar, Piano, Ukulele, Bass and Voice";

	private const string BgUriTemplate = "{0}/Premium/Images/{1}";

	private const string InstrumentAll = "all";

	[SerializeField]
	[Header("Text Labels")]
	private Text Title;

	[SerializeField]
	private Text InstrumentLabel;

	[SerializeField]
	private Text PriceTag;

	[SerializeField]
	private Text CurrencyTag;

	[SerializeField]
	private Text BillingTag;

	[SerializeField]
	private Text ButtonInstrumentLabel;

	[SerializeField]
	private Text LessonTimer;

	[SerializeField]
	[Header("Hiding Objects")]
	private GameObject Subtitle;

	[SerializeField]
	private GameObject BulletPoints;

	[SerializeField]
	private GameObject IconOneInstrument;

	[SerializeField]
	private GameObject IconAllInstruments;

	[SerializeField]
	private GameObject CloseButton;

	[SerializeField]
	private GameObject ChangeInstrumentButton;

	[SerializeField]
	[Header("Animated Components")]
	private CanvasGroup InfoPanel;

	[SerializeField]
	private RawImage AdBackground;

	[SerializeField]
	private RectTransform CanvasTransform;

	/// <summary>
	/// Set only by SetupPlanInfo; it selects the product that purchase, details and the next toggle
	/// use.
	/// </summary>
	private bool isShowingAllInstruments;

	private Action purchaseCallback;

	/// <summary>
	/// Kept so ToggleInstrumentPlan can ignore taps while a swap is still playing.
	/// </summary>
	private Sequence animationInfo;

	/// <summary>
	/// Owned by this page instance; Close destroys its textures and disposes it, and a later page
	/// instance gets a cache of its own.
	/// </summary>
	private readonly AsyncCache<string, Texture2D> BgCache = new AsyncCache<string, Texture2D>(TextureDownloader, true);

	/// <summary>
	/// Maps each BgCache key (an instrument's API string, or "all") to the image file name appended
	/// to the image path; a key missing here makes the dictionary indexer in TextureDownloader
	/// throw.
	/// </summary>
	private static readonly Dictionary<string, string> BgNames = new Dictionary<string, string>
	{
		{
			Instrument.Guitar.ApiString(),
			"Ad03.jpg"
		},
		{
			Instrument.Piano.ApiString(),
			"PianoAd01.jpg"
		},
		{
			Instrument.Bass.ApiString(),
			"bassPhoto01.jpg"
		},
		{
			Instrument.Ukulele.ApiString(),
			"ukuleleAd02.jpg"
		},
		{
			Instrument.Voice.ApiString(),
			"VoiceAd01.jpg"
		},
		{
			"all",
			"AllInstrumentsAd01.jpg"
		}
	};

	private ShopItem oneInstrProduct;

	private ShopItem allInstrProduct;

	private IDisposable lessonCounter;

	private IDisposable download;

	private IDisposable notificationSubscription;

	private ProfileManager profileManager;

	[Inject]
	private void Initialize(ProfileManager profileManager, IManagingSubscription subscriptionManager)
	{
		this.profileManager = profileManager;
		// Only Subscribed notifications close the page; the handle is kept so that Close can
		// dispose of it.
		notificationSubscription = subscriptionManager.SubscriptionNotifications.Where((SubscriptionNotification n) => n == SubscriptionNotification.Subscribed).Subscribe(delegate
		{
			OnUserSubscribed();
		});
	}

	public static void Show(PaywallSource source, ShopItem oneInstrumentProduct, ShopItem allInstrumentsProduct, Action confirm = null)
	{
		MenuPage<PaywallMenuPage>.CreateInstance().ShowInstance(source, oneInstrumentProduct, allInstrumentsProduct, confirm);
	}

	private void ShowInstance(PaywallSource source, ShopItem oneInstrumentProduct, ShopItem allInstrumentsProduct, Action confirm)
	{
		oneInstrProduct = oneInstrumentProduct;
		allInstrProduct = allInstrumentsProduct;
		purchaseCallback = confirm;
		// Onboarding shows the subtitle and the instrument switch but no bullet points or close
		// button; both end-of-lesson sources get the reverse.
		Subtitle.SetActive(source == PaywallSource.Onboarding);
		ChangeInstrumentButton.SetActive(source == PaywallSource.Onboarding);
		BulletPoints.SetActive(source != PaywallSource.Onboarding);
		CloseButton.SetActive(source != PaywallSource.Onboarding);
		string format = ((source == PaywallSource.Onboarding) ? "Join FREE for {0} days" : "Try Premium FREE for {0} days");
		Title.text = string.Format(format, Subscription.FreeTrialLength);
		if (source == PaywallSource.SoftEndLesson)
		{
			// Filled once right away so the countdown is not blank during the first second before
			// the interval ticks.
			UpdateLessonTimer();
			LessonTimer.gameObject.SetActive(value: true);
			lessonCounter = Observable.Interval(TimeSpan.FromSeconds(1.0)).Subscribe(delegate
			{
				UpdateLessonTimer();
			});
		}
		else
		{
			LessonTimer.gameObject.SetActive(value: false);
		}
		SetupPlanInfo(showAll: false);
		Open();
		// Requests the all-instruments background now, with no handler, so the fetch is already
		// under way when the user first toggles to that plan.
		BgCache.Get("all").Subscribe();
	}

	private static IObservable<Texture2D> TextureDownloader(string instrName, IProgress<float> progress = null)
	{
		Uri bgUrl = new Uri($"{ApiAddresses.CloudFrontBaseUrl}/Premium/Images/{BgNames[instrName]}");
		// Gives up after 30 seconds; failures are logged and the error still reaches the
		// subscriber.
		return Observable.Timeout(HTTP.DownloadImage(new BasicRequest(bgUrl)), TimeSpan.FromSeconds(30.0)).DoOnError(delegate(Exception e)
		{
			Debug.LogError($"Could not download paywall background {bgUrl}: {e}");
		});
	}

	private void SetupPlanInfo(bool showAll)
	{
		ShopItem productDetails = ((!showAll) ? oneInstrProduct : allInstrProduct);
		string arg = (showAll ? "all" : ProfileManager.CurrentInstrument.ApiString());
		// The flag picks the billing line: yearly billing with the total and currency, or a fixed
		// monthly-billing sentence.
		string format = ((!VariableDeclarations.Revenue.YearlyM) ? "Billed yearly ({0} {1})" : "Yearly plan billed monthly");
		if (showAll)
		{
			InstrumentLabel.text = ((!VariableDeclarations.Voice.AllowAccess) ? "Guitar, Piano, Ukulele and Bass" : "Guitar, Piano, Ukulele, Bass and Voice");
		}
		else
		{
			InstrumentLabel.text = ProfileManager.CurrentInstrument.ToString();
		}
		// The texture arrives asynchronously, so ShowBg may run after the swap animation has
		// already faded the panel back in.
		BgCache.Get(arg).Subscribe(ShowBg);
		IconOneInstrument.SetActive(!showAll);
		IconAllInstruments.SetActive(showAll);
		// The button names the plan that is not on screen: the current instrument while all
		// instruments are shown, otherwise the all-instruments offer.
		ButtonInstrumentLabel.text = (showAll ? ProfileManager.CurrentInstrument.ToString() : "Get All Instruments");
		PriceTag.text = productDetails.MonthlyAmount.ToString();
		CurrencyTag.text = productDetails.Currency;
		BillingTag.text = string.Format(format, productDetails.TotalAmount, productDetails.Currency);
		// Set last so that purchases, details and the next toggle follow the plan just displayed.
		isShowingAllInstruments = showAll;
	}

	private void UpdateLessonTimer()
	{
		TimeSpan timeSpan = TimeSpan.FromSeconds(AdLessonController.Instance.SecondsUntilNextLessonAvailable);
		// Hours come from TotalHours, so they can go past 24: 90061 seconds shows as 25:01:01.
		LessonTimer.text = string.Format("Next lesson in\n{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
	}

	private void ShowBg(Texture2D bgTexture)
	{
		if (!(AdBackground == null) && !(bgTexture == null))
		{
			// The texture is swapped first, then the background fades to Grey6 over 0.3 seconds,
			// lifting the black tint that ToggleInstrumentPlan applies.
			Sequence sequence = DOTween.Sequence();
			sequence.AppendCallback(delegate
			{
				SetBackgroundTexture(bgTexture);
			});
			sequence.Append(AdBackground.DOColor(Colors.Grey6, 0.3f));
		}
	}

	private void OnUserSubscribed()
	{
		Close();
	}

	protected override void Close()
	{
		Disposable.SafeDispose(ref notificationSubscription);
		Disposable.SafeDispose(ref lessonCounter);
		Disposable.SafeDispose(ref download);
		// Cached textures are destroyed while the cache can still list them, and only then is the
		// cache itself disposed.
		foreach (Texture2D item in BgCache.GetAllCached())
		{
			UnityEngine.Object.Destroy(item);
		}
		BgCache.Dispose();
		base.Close();
	}

	public void PurchaseClicked()
	{
		// Buys whichever plan is currently shown and hands the confirm action given to Show to
		// Buy.
		ShopItem productDetails = (isShowingAllInstruments ? allInstrProduct : oneInstrProduct);
		productDetails.Buy(null, true, purchaseCallback, null, null, null);
	}

	public void DetailsClicked()
	{
		ShopItem productDetails = (isShowingAllInstruments ? allInstrProduct : oneInstrProduct);
		PaymentDetailsMenuPage.Show(productDetails.MonthlyAmount, null, productDetails.Currency);
	}

	public void ToggleInstrumentPlan()
	{
		// Taps during a running swap are ignored, so the panel's resting height is never captured
		// in the middle of the animation.
		if (animationInfo != null && animationInfo.IsPlaying())
		{
			return;
		}
		// The panel drops 30 units while it fades out and the background turns black. The plan
		// content is swapped while the panel is hidden, then the panel returns to this captured
		// height and fades back in. Each phase takes 0.3 seconds.
		float num = InfoPanel.transform.position.y;
		animationInfo = DOTween.Sequence();
		animationInfo.Append(InfoPanel.transform.DOMoveY(num - 30f, 0.3f)).SetEase(Ease.OutQuad);
		animationInfo.Join(InfoPanel.DOFade(0f, 0.3f).SetEase(Ease.OutQuart));
		animationInfo.Join(AdBackground.DOColor(Color.black, 0.3f));
		animationInfo.AppendCallback(delegate
		{
			SetupPlanInfo(!isShowingAllInstruments);
		});
		animationInfo.Append(InfoPanel.transform.DOMoveY(num, 0.3f)).SetEase(Ease.OutQuad);
		animationInfo.Join(InfoPanel.DOFade(1f, 0.3f).SetEase(Ease.OutQuart));
		animationInfo.Play();
	}

	private void SetBackgroundTexture(Texture2D bgTexture)
	{
		Vector2 fullScreenImageSize = GetFullScreenImageSize(bgTexture.width, bgTexture.height);
		TransformExtentions.SetWidth(AdBackground.rectTransform, fullScreenImageSize.x);
		TransformExtentions.SetHeight(AdBackground.rectTransform, fullScreenImageSize.y);
		AdBackground.texture = bgTexture;
	}

	/// <summary>
	/// Scales the texture to cover the canvas while keeping its aspect ratio: the width is matched
	/// first, and the height is raised to the canvas height if it falls short. On a 1080x1920
	/// canvas, a 1000x500 texture (ratio 2) first gives 1080x540, which is too short, so it becomes
	/// 3840x1920; a 500x1000 texture gives 1080x2160 and stays that size.
	/// </summary>
	public Vector2 GetFullScreenImageSize(float originalTextureW, float originalTextureH)
	{
		// A zero side would give a zero or infinite ratio, so a zero size is returned instead.
		if (originalTextureW == 0f || originalTextureH == 0f)
		{
			return Vector2.zero;
		}
		float num = CanvasTransform.GetWidth();
		float num2 = CanvasTransform.GetHeight();
		float num3 = originalTextureW / originalTextureH;
		Vector2 result = new Vector2(num, num / num3);
		if (result.y < num2)
		{
			result.y = num2;
			result.x = result.y * num3;
		}
		return result;
	}
}
