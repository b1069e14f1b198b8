/*
 * Shows a top-menu premium button in one of three layouts chosen from the current account's
 * subscription, or hides the button entirely. Awake hides everything and builds the layout, and
 * the static profile-update event rebuilds it until OnDestroy unsubscribes. A red-dot badge shows
 * for each account until its first press, remembered in PlayerPrefs under the key prefix plus the
 * account id.
 */
using Analysis;
using UnityEngine;
using Zenject;

public class SubscribeButton : MonoBehaviour
{
	private const string ButtonBadgePrefKey = "PremiumUserBadgeRedDotShown_";

	[SerializeField]
	private GameObject SubscribeLayout;

	[SerializeField]
	private GameObject TryPremiumLayout;

	[SerializeField]
	private GameObject UpgradeLayout;

	[SerializeField]
	private NotificationCircle Notification;

	private GameObject currentActiveLayout;

	private RevenueController revenueController;

	private IManagingProfileInfo profileManager;

	private MenuAnalytics menuAnalytics;

	private string analyticsButtonName;

	/// <summary>
	/// True once a layout has been chosen; it is cleared only when a later rebuild finds no payment
	/// incident.
	/// </summary>
	public bool Visible => currentActiveLayout != null;

	[Inject]
	private void Initialize(RevenueController revenueController, IManagingProfileInfo profileManager, MenuAnalytics menuAnalytics)
	{
		this.revenueController = revenueController;
		this.profileManager = profileManager;
		this.menuAnalytics = menuAnalytics;
	}

	private void Awake()
	{
		ProfileManager.OnProfileUpdated += SetupButtonLayout;
		SubscribeLayout.SetActive(value: false);
		TryPremiumLayout.SetActive(value: false);
		UpgradeLayout.SetActive(value: false);
		base.gameObject.SetActive(value: false);
		SetupButtonLayout(profileManager.Current);
	}

	private void OnDestroy()
	{
		ProfileManager.OnProfileUpdated -= SetupButtonLayout;
	}

	private void SetupButtonLayout(UserAccount account)
	{
		base.gameObject.SetActive(value: false);
		SubscriptionInfo subscription = account.Subscription;
		// With a payment incident the button stays hidden, and the previous layout choice is left
		// untouched.
		if (!string.IsNullOrEmpty(subscription.PaymentIncident))
		{
			return;
		}
		if (currentActiveLayout != null)
		{
			currentActiveLayout.SetActive(value: false);
			currentActiveLayout = null;
		}
		// The first match wins: a paying, upgradable user gets Upgrade; someone not in trial with
		// a trial available gets Try Premium; anyone neither paying nor in trial gets Subscribe.
		// Every other case returns with the button hidden and no layout.
		if (subscription.IsPaying() && subscription.IsUpgradable())
		{
			currentActiveLayout = UpgradeLayout;
			analyticsButtonName = "Top Menu Upgrade";
		}
		else if (!subscription.IsInTrial() && subscription.IsTrialAvailable())
		{
			currentActiveLayout = TryPremiumLayout;
			analyticsButtonName = "Top Menu Try Premium";
		}
		else if (!subscription.IsPaying() && !subscription.IsInTrial())
		{
			currentActiveLayout = SubscribeLayout;
			analyticsButtonName = "Top Menu Subscribe";
		}
		else
		{
			return;
		}
		if (Notification != null)
		{
			// The stored value defaults to 0, so the badge shows a count of 1 until a press stores
			// 1 for this account id.
			Notification.Count = ((PlayerPrefs.GetInt("PremiumUserBadgeRedDotShown_" + account.Id, 0) == 0) ? 1 : 0);
		}
		currentActiveLayout.SetActive(value: true);
		base.gameObject.SetActive(value: true);
	}

	public void OnButtonPressed()
	{
		if (Notification != null && Notification.Count > 0)
		{
			Notification.Count = 0;
			PlayerPrefs.SetInt("PremiumUserBadgeRedDotShown_" + profileManager.Current.Id, 1);
		}
		// Sends the analytics name that was picked together with the current layout.
		menuAnalytics.SendButtonClicked(analyticsButtonName);
		revenueController.ShowShopFromSubscribeButton();
	}
}
