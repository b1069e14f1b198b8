/*
 * Holds the list of purchasable plans and picks the purchase or upgrade screen to open. HGMGQKB
 * routes by feature toggles, subscription state and upgradeability to a trial page, the shop, an
 * email step or an explanatory popup. DXUXEMB requests plan prices, either for a fixed id list
 * when the user has no plan or for the current and upgradable plans. ApplyPlans then stores them
 * sorted by a plan id list, records the profile, plan and instrument, and raises ProductsUpdated.
 * FXVeGYA compares that record with the current state, and Products returns null while it reports
 * that a refetch is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BestHTTP;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;

public class fWQaNPB
{
	/// <summary>
	/// Returns null while FXVeGYA reports missing or stale data, so callers get a list only after a
	/// fetch matching the current profile, plan and instrument has succeeded.
	/// </summary>
	public List<ShopItem> Products
	{
		get
		{
			if (!FXVeGYA())
			{
				return products;

			}
			return null;
		}
		private set { products = value; }
	}

	/// <summary>
	/// Null when there is no profile manager or profile, and empty when the subscription has no
	/// plan; an id ending in "_eu" is cut at its last underscore, e.g. "plan_yearly_eu" becomes
	/// "plan_yearly".
	/// </summary>
	public static string CurrentPlanId
	{
		get
		{
			if (SingletonBehaviour<ProfileManager>.Instance == null || SingletonBehaviour<ProfileManager>.Instance.Current == null)
			{
				return null;
			}
			if (SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.Plan != null)
			{
				string planId = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.Plan.Id;

				if ((planId.EndsWith("_eu")))
				{
					planId = planId.Remove(planId.LastIndexOf('_'));
				}
				return planId;
			}
			return string.Empty;
		}
	}

	public bool SubscribedToCurrentInstrument
	{
		get
		{
			if (SingletonBehaviour<ProfileManager>.Instance == null)
			{
				return false;
			}
			return SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.IsPremiumActive();
		}
	}

	public bool HasMonthlySubscriptionForCurrentInstrument
	{
		get
		{
			return (SubscribedToCurrentInstrument &&
			        (!SubscriptionProductInfo.IsForAllInstruments(CurrentPlanId)) &&
			        SubscriptionProductInfo.IsMonthly(CurrentPlanId));
		}
	}

	public bool HasMonthlySubscriptionForAnotherInstrument
	{
		get
		{
			return (!SubscribedToCurrentInstrument &&
			        (SubscriptionProductInfo.IsMonthly(CurrentPlanId)));
		}
	}

	public bool HasYearlySubscriptionForOneInstrument
	{
		get
		{
			return (!SubscriptionProductInfo.IsForAllInstruments(CurrentPlanId) && SubscriptionProductInfo.IsYearly(CurrentPlanId));
		}
	}

	public bool HasMonthlySubscriptionForAllInstruments
	{
		get
		{
			return (CurrentPlanId.Contains("all") && SubscriptionProductInfo.IsYearly(CurrentPlanId));
		}
	}

	public fWQaNPB(AcMEHGf purchaseHandler, DiContainer container, NFGREcB optionalService = null)
	{
		this.purchaseHandler = purchaseHandler;
		this.optionalService = optionalService;
		this.container = container;
		// A variable reload only sets refreshRequested, so the next FXVeGYA check reports stale
		// data and the next shop show refetches.
		LeanplumVariableSynchronizer.VariablesChanged.Subscribe(_ => OnVariablesChanged());
	}

	public event Action ProductsUpdated;

	/// <summary>
	/// The order of checks decides the screen: first the weekly trial, then a popup on iOS with the
	/// weekly toggle, then the free-trial branch, then the shop when there is no plan or the
	/// subscription is app-upgradable, then the email flow, and last the not-possible popup.
	/// Nothing happens without a current profile.
	/// </summary>
	public void HGMGQKB(bool fromSongs = false, Action onClose = null, string trackingSource = null, int? trackingLessonIndex = null, int? trackingAdIndex = null, string trackingAdId = null)
	{
		if (SingletonBehaviour<ProfileManager>.Instance.Current == null)
		{
			return;
		}
		if (FeatureToggles.WeeklyPlan.IsEnabled && AcMEHGf.WOKGOYB())
		{
			WeeklyFreeTrialMenuPage.Show(onClose, null, false, trackingLessonIndex, trackingAdIndex, trackingSource);
			return;
		}
		if (PlatformDefines.IOS && FeatureToggles.WeeklyPlan.IsEnabled)
		{
			NXfOTZe();
			return;
		}
		if (AcMEHGf.LJEDKOB())
		{
			// The purchase handler is called directly when opened from songs, or on standalone
			// with the free-trial variable off; otherwise the free-trial page opens.
			var enableFreeTrialFromLeanPlum = (bool)VariableDeclarations.Revenue.FreeTrialEnabled;
			if (fromSongs || ((PlatformDefines.Standalone && !enableFreeTrialFromLeanPlum)))
			{
				purchaseHandler.AIJBcFe(fromSongs, onClose);
			}
			else
			{
				FreeTrialMenuPage.Show(onClose, null, false, trackingLessonIndex, trackingAdIndex, trackingSource);
			}
			return;
		}
		var isMobileSubscriptionUpgradable = (SingletonBehaviour<ProfileManager>
			                                         .Instance.Current.Subscription.AppUpgradeability() ==
		                                       Subscription.AppUpgradabilityType.AppUpgradable);
		if (String.IsNullOrEmpty(CurrentPlanId) || isMobileSubscriptionUpgradable)
		{
			ShopMenuPage<ShopMenuPage>.Show(fromSongs, onClose, trackingSource, trackingLessonIndex, trackingAdIndex, trackingAdId);
		}
		else
		{
			if ((SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.AppUpgradeability() == Subscription.AppUpgradabilityType.EmailUpgradable))
			{
				if (SingletonBehaviour<ProfileManager>.Instance.Current.HasTemporaryEmail())
				{
					SimpleMenuPage<AuthAddEmailMenuPage>.Show();
				}
				else
				{
					UpgradeHelper.SendUpgradeEmail();
				}
				return;

			}
			ShowUpgradeNotPossiblePopup();
		}
	}

	public void NXfOTZe()
	{
		GenericChoicePopup.Show("Upgrade to All Instruments",
			"To upgrade to all instruments, please go to your iTunes account on your Apple mobile device and upgrade your Privaren subscription.",
			new[] {"OK"}, null, false);
	}

	/// <summary>
	/// Closes each purchase page that may be open and passes success on to the licensed page.
	/// </summary>
	public void AXSYBfB(bool success)
	{
		ShopMenuPage<ShopMenuPage>.Hide();
		AbstractSubscriptionsMenuPage<FreeTrialMenuPage>.Hide();
		WeeklyFreeTrialMenuPage.Hide();
		LicensedPremiumMenuPage.CloseWithSuccessState(success);
	}

	private void ShowUpgradeNotPossiblePopup()
	{
		string title, message;
		string buttonLabel = "OK";
		Action<int?> callback = null;
		// Only the app-upgradable case gets its own button label and OnOpenWebPageChosen as
		// callback; the other cases show OK with no callback.
		switch (SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.AppUpgradeability())
		{
			case Subscription.AppUpgradabilityType.AppUpgradable:
				title = "Please upgrade on web page";
				message =
					"Thanks for wanting to upgrade! Because you originally subscribed on our web page, we unfortunately can’t process your upgrade on our mobile app.\n\nPlease sign in to the web page to upgrade!";
				buttonLabel = "Open Web Page";
				callback = OnOpenWebPageChosen;
				break;
			case Subscription.AppUpgradabilityType.LorreRelContactSupport:
				title = "Please contact our support to upgrade";
				message =
					"Your current subscription has been migrated from LorreRel and cannot be upgraded until it expires. To upgrade to Privaren for Piano you have to cancel the current subscription first by contacting support@musicapp.example.";
				break;
			case Subscription.AppUpgradabilityType.NotUpgradable:
			default:
				title = "Upgrade not possible";
				message =
					"Thanks for wanting to upgrade! Unfortunately, we currently don’t support a direct upgrade for your subscription type.\n\nPlease contact support@musicapp.example.\nWe apologize for the inconvenience.";
				break;
		}
		GenericChoicePopup.Show(title, message, new[] {buttonLabel}, callback, false);
	}

	private void OnOpenWebPageChosen(int? buttonIndex)
	{
		ProfilePageLauncher.Open(ProfilePageLauncher.ProfilePage.UpgradeSubscription);
	}

	public void DXUXEMB()
	{
		// Cleared before the request, so a variable reload while it runs sets the flag again and
		// forces a later refetch.
		refreshRequested = false;
		if (SingletonBehaviour<ProfileManager>.Instance == null || SingletonBehaviour<ProfileManager>.Instance.Current == null)
		{
			Debug.LogWarning("Trying to fetch plans before profile is setted");
			return;
		}
		Debug.Log("Fetching plans from " + new System.Diagnostics.StackTrace());
		var enablePurchasePlansFromServer =  !string.IsNullOrEmpty(CurrentPlanId);
		var mobileSubscription = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription;
		var userIsUsingIosMobileSubscription =
			(mobileSubscription.SubscriptionType == Subscription.SubscriptionKind.IosSubscription);

		// Returning here leaves products and the fetch record unchanged.
		if (PlatformDefines.IOS)
		{
			// If user is not subscribed OR if user has ios subscription in iOS,
			// no need to retrieve plans from server
			if (enablePurchasePlansFromServer == false || userIsUsingIosMobileSubscription == true)
			{
				return;
			}
		}
		// Without a plan, the ids are monthly then yearly for the flag false, the same pair for
		// the flag true, and two licensed ids when supported; YearlyM swaps each yearly id for the
		// monthly-billed one.
		var planIds = new List<string>();
		if (!enablePurchasePlansFromServer)
		{
			var useYearlyPlans = (bool)VariableDeclarations.Revenue.YearlyM;
			planIds.Add(SubscriptionProductInfo.GetMonthlyId(false));
			planIds.Add((useYearlyPlans ? SubscriptionProductInfo.GetYearlyMonthlyBilledId(false) : SubscriptionProductInfo.GetYearlyId(false)));
			planIds.Add(SubscriptionProductInfo.GetMonthlyId(true));
			planIds.Add((useYearlyPlans ? SubscriptionProductInfo.GetYearlyMonthlyBilledId(true) : SubscriptionProductInfo.GetYearlyId(true)));
			if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
			{
				var licensedPlanType = ((!useYearlyPlans) ? SubscriptionProductInfo.ProductType.MONTHLY : SubscriptionProductInfo.ProductType.YEARLY);
				planIds.Add(SubscriptionProductInfo.BuildProductId(SubscriptionProductInfo.ProductType.MONTHLY, false, true));
				planIds.Add(SubscriptionProductInfo.BuildProductId(licensedPlanType, false, true));
			}

			var plansRequest = new ApiRequest("/payment/plans/ids", HTTPMethods.Post);
			plansRequest.AddParameter("plans", planIds);
			// ApplyPlans sorts the response by this list, which gives PopulateItems its index
			// layout.
			plansRequest.Execute<KHVJFQB>(delegate(ApiResponse<KHVJFQB> response)
			{
				ApplyPlans(planIds, response);
			});
		}
		else
		{
			var subscriptionRequest = new ApiRequest("/users/profile/subscription");
			if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
			{
				subscriptionRequest.AddParameter("licensed", true);
			}

			subscriptionRequest.Execute<EdFYQLB>(OnSubscriptionFetched);
		}
	}

	private void OnSubscriptionFetched(ApiResponse<EdFYQLB> response)
	{
		// The current plan leads the request list and upgrade=true is sent; the returned prices
		// are ordered by response.Data.UpgradablePlans.
		var item = CurrentPlanId;
		var list = new List<string>
		{
			item
		};
		if ((response.Data.UpgradablePlans != null) &&
		    (response.Data.UpgradablePlans.Count > 0))
		{
			list.AddRange(response.Data.UpgradablePlans);
		}

		var plansRequest = new ApiRequest("/payment/plans/ids", HTTPMethods.Post);
		plansRequest.AddParameter("plans", list);
		plansRequest.AddParameter("upgrade", true);
		plansRequest.Execute<KHVJFQB>(delegate(ApiResponse<KHVJFQB> pricesResponse)
		{
			ApplyPlans(response.Data.UpgradablePlans, pricesResponse);
		});
	}

	private void ApplyPlans(List<string> planIds, ApiResponse<KHVJFQB> response)
	{
		// On failure nothing is stored and ProductsUpdated is not raised, so FXVeGYA keeps
		// reporting a refetch.
		if (!response.IsSuccess)
		{
			response.LogIfNoOcurred("Failed fetching plan prices");
			return;
		}

		foreach (var plan in response.Data.Plans)
		{
			Debug.Log("Loaded " + plan.ID);
		}
		// OrderBy uses each plan's position in planIds; an id not in the list gets -1 and sorts
		// before all listed ones, and ties keep response order.
		products =
			response.Data.Plans.OrderBy(plan => planIds.IndexOf(plan.ID)).ToList();
		RememberFetchState();
		if (ProductsUpdated != null)
		{
			ProductsUpdated();
		}
	}

	/// <summary>
	/// True when nothing is cached, when the profile id, plan id or instrument differ from the last
	/// successful fetch, or after a refresh request.
	/// </summary>
	public bool FXVeGYA()
	{
		if (products == null)
		{
			return true;
		}

		var profileChanged = fetchedProfileId != SingletonBehaviour<ProfileManager>.Instance.Current.Id;
		var planChanged = fetchedPlanId != CurrentPlanId;
		var instrumentChanged = fetchedInstrument != ProfileManager.CurrentInstrument;
		return (profileChanged || planChanged || instrumentChanged || refreshRequested);
	}

	private void RememberFetchState()
	{
		fetchedProfileId = SingletonBehaviour<ProfileManager>.Instance.Current.Id;
		fetchedPlanId = CurrentPlanId;
		fetchedInstrument = ProfileManager.CurrentInstrument;
	}

	/// <summary>
	/// Strips everything but digits, dots and commas, trims non-digits from both ends, then reads
	/// the separator position as the decimal place. E.g. "$9.99" becomes "9.99"; the dot is third
	/// from last, so the digits "999" are divided by 100, giving 9.99. "12,5 €" gives "125" / 10 =
	/// 12.5, and "1.234" has a separator in neither spot and becomes 1234. Text with no digits, or
	/// a digit string too long for int, yields 0.
	/// </summary>
	public float EXIccKB(string priceText)
	{
		var str = priceText;
		var pattern = @"[^0-9.,]";

		str = Regex.Replace(str, pattern, string.Empty);

		int num;
		while (str.Length > 1 && !int.TryParse(String.Empty + str[str.Length - 1], out num))
		{
			str = str.Remove((str.Length - 1), 1);
		}

		while (str.Length > 1 && !int.TryParse(String.Empty + str[0], out num))
		{
			str = str.Remove((0), 1);
		}

		float number = 0;

		if (str.Length >= 4 && (str[str.Length - 3] == '.' || str[str.Length - 3] == ',')) // 99.99€, 9.99€, 99,99€
		{
			pattern = @"[^0-9]";
			str = Regex.Replace(str, pattern, string.Empty);

			var intValue = 0;
			int.TryParse(str, out intValue);
			number = (float)intValue / 100;
		}
		else if (str.Length >= 3 && (str[str.Length - 2] == '.' || str[str.Length - 2] == ',')) // 9.9€, 9,9€
		{
			pattern = @"[^0-9]";
			str = Regex.Replace(str, pattern, string.Empty);

			var intValue = 0;
			int.TryParse(str, out intValue);
			number = (float)intValue / 10;
		}
		else // 9€, 99€
		{
			pattern = @"[^0-9]";
			str = Regex.Replace(str, pattern, string.Empty);

			var intValue = 0;
			int.TryParse(str, out intValue);
			number = intValue;
		}

		return number;
	}

	public enum cZFSVDB
	{
		MONTHLY = 0,
		YEARLY = 1,
		MONTHLY_ALL = 2,
		YEARL_ALL = 3,
		MONTHLY_LICENSED = 4,
		YEARLY_LICENSED = 5,
	}

	public class EdFYQLB
	{
		/// <summary>
		/// Maps the upgradable_plans key; OnSubscriptionFetched appends the list only when it is
		/// non-null and non-empty.
		/// </summary>
		[JsonProperty("upgradable_plans")]
		public List<string> UpgradablePlans { get; set; }
	}

	public class KHVJFQB
	{
		public List<ShopItem> Plans { get; set; }
	}

	private void OnVariablesChanged()
	{
		Debug.Log("Refresh plans after Leanplum variables reload");
		refreshRequested = true;
	}

	private List<ShopItem> products;

	private string fetchedProfileId;

	private string fetchedPlanId;

	private Instrument fetchedInstrument;

	/// <summary>
	/// Set on a variable reload and cleared when DXUXEMB starts.
	/// </summary>
	private bool refreshRequested;

	private AcMEHGf purchaseHandler;

	private DiContainer container;

	private NFGREcB optionalService;
}
