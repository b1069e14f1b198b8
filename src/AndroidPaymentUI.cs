/*
 * Shows a portrait payment page for one subscription item and lets the user pay by card or by
 * PayPal. SetupAndShowPaymentMenu stores the item and tracking values in static fields and calls
 * SetupLayout. SetupLayout fills the trial or premium labels and creates the Adyen component once.
 * On purchase by card, the fields pass ValidateInputFields and Adyen encrypts them. Its success
 * event runs SuccessHandler, which posts the token to the server, and OnPaymentRequestFinished
 * then shows the error or runs ProcessSuccess. The PayPal path fetches a redirect address and
 * opens it, with ProcessSuccess handed to the subscription listener as its callback. Leaving by
 * back or by success goes through rotateScreenAndStartMenu, which hides the form, turns the screen
 * to landscape and hides the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AndroidPaymentUI : SimpleMenuPage<AndroidPaymentUI>
{
	/// <summary>
	/// JSON body of a failed subscribe response; OnPaymentRequestFinished reads only
	/// ResponseData.ErrorMessage from it.
	/// </summary>
	public class ErrorResponse
	{
		public ErrorResponse()
		{
		}

		[JsonProperty("response_data")]
		public ErrorResponseData ResponseData {
			get;
			set;
		}
	}

	public class ErrorResponseData
	{
		public ErrorResponseData()
		{
		}

		[JsonProperty("error_code")]
		public string ErrorCode {
			get;
			set;
		}

		[JsonProperty("error")]
		public string ErrorMessage {
			get;
			set;
		}
	}

	/// <summary>
	/// Body of a successful PayPal process response; RedirectAddress is the checkout address that
	/// OpenPaypalWebPage opens.
	/// </summary>
	public class PaypalRedirectResponse
	{
		public PaypalRedirectResponse()
		{
		}

		[JsonProperty("redirect")]
		public string RedirectAddress {
			get;
			set;
		}
	}

	public const string AllInstruments = "All Instruments";

	public Text PageTitle;

	public Text PurchaseButtonLabel;

	public GameObject PurchaseButton;

	/// <summary>
	/// Only one of these two option blocks is active, chosen by the Revenue.Paypal flag in
	/// SetupLayout.
	/// </summary>
	[Header("PaymentOptions")]
	public GameObject CreditCardOnly;

	public GameObject CreditCardPaypal;

	[Header("Free Trial Page")]
	public GameObject FreeTrialRoot;

	public Text FreeTrialSelectPlanLabel;

	public Text FreeTrialAmountChargedTitle;

	public Text FreeTrialAmountCharged;

	public Text CostOfTrialAmount;

	public GameObject FreeTrialButtonNotes;

	public GameObject FreeTrialBillingDetailsButton;

	public Text FreeTrialRecurringNotes;

	public GameObject FreeTrialYearlyMButtonNotes;

	[Header("Premium Page")]
	public GameObject PremiumPageRoot;

	public Text PremiumSelectPlanLabel;

	public Text PremiumAmountChargedLabel;

	public Text PremiumAmountChargedTitle;

	public GameObject PremiumButtonNotes;

	public GameObject PremiumBillingDetailsButton;

	[Header("Input fields")]
	public GameObject CreditCardForm;

	public InputField CardNumberInput;

	public InputField EmailInput;

	public InputField FullNameInput;

	public InputField ExpirationMonthInput;

	public InputField ExpirationYearInput;

	public InputField CvcInput;

	/// <summary>
	/// Shown while the page rotates away; OnEnable turns it off so a reopened page starts without
	/// it.
	/// </summary>
	public GameObject WaitingScreen;

	/// <summary>
	/// Set by SetupLayout; it picks the trial labels, the freetrial request parameter and which
	/// tracking event ProcessSuccess sends.
	/// </summary>
	private bool freeTrial;

	/// <summary>
	/// True after SetupPaypalView and false after SetupCreditCardView; OnPurchaseClicked branches
	/// on it, and SetupLayout does not reset it.
	/// </summary>
	private bool paypal;

	/// <summary>
	/// Created by the first SetupLayout call on a GameObject of its own, which is also the only
	/// place its events are subscribed.
	/// </summary>
	private Adyen adyen;

	/// <summary>
	/// The indexer throws KeyNotFoundException for any other code, so PurchaseItem.Currency must be
	/// EUR or USD when SetupLayout runs.
	/// </summary>
	public static readonly Dictionary<string, string> CurrencyToSymbol = new Dictionary<string, string> {
		{ "EUR", "€" },
		{ "USD", "$" }
	};

	/// <summary>
	/// The tracking values are static and set by SetupAndShowPaymentMenu; SetupTrackingParameters
	/// sends each one only when it holds a value.
	/// </summary>
	private static int? LessonIndex;

	private static int? AdIndex;

	private static string AdId;

	private static string Source;

	/// <summary>
	/// Static so the static entry point can set it; methods that read it assume
	/// SetupAndShowPaymentMenu has already run.
	/// </summary>
	private static ShopItem PurchaseItem;

	/// <summary>
	/// Collected in Awake; rotateScreenAndStartMenu forces all of them invisible before it
	/// deactivates the card form.
	/// </summary>
	private NativeEditHider[] boxHiders;

	/// <summary>
	/// Native edit box of the card number field; CreditCardInputChanged writes the formatted number
	/// back through it.
	/// </summary>
	private NativeEditBox CCNumberNative;

	private fWQaNPB shopManager;

	private SubscriptionNotificationHandler subscriptionStateListener;

	/// <summary>
	/// Zenject injection supplies the shop manager and the listener whose SubscribedCallBack is set
	/// on purchase.
	/// </summary>
	[Inject]
	public void Initialize(fWQaNPB manager, SubscriptionNotificationHandler subscriptionStateListener)
	{
		shopManager = manager;
		this.subscriptionStateListener = subscriptionStateListener;
	}

	protected override void Awake()
	{
		base.Awake();
		// Passing true includes inactive children, so hiders under currently hidden parts are
		// found too.
		boxHiders = GetComponentsInChildren<NativeEditHider>(true);
		CCNumberNative = CardNumberInput.GetComponent<NativeEditBox>();
	}

	private void OnEnable()
	{
		WaitingScreen.SetActive(value: false);
	}

	/// <summary>
	/// Builds the page for PurchaseItem, which must already be set. The trial branch shows a zero
	/// cost and a trial end date seven days from today. The premium branch shows the price under a
	/// Monthly or Yearly title. Yearly-billed-monthly plans then get their own notes, which
	/// override the trial note set in the branch.
	/// </summary>
	private void SetupLayout(bool freeTrial)
	{
		CreditCardOnly.SetActive(!VariableDeclarations.Revenue.Paypal.Value);
		CreditCardPaypal.SetActive(VariableDeclarations.Revenue.Paypal.Value);
		// Runs only on the first call, so repeated shows reuse one Adyen object and its handlers
		// are not subscribed twice.
		if (adyen == null)
		{
			GameObject gameObject = new GameObject();
			gameObject.transform.name = "Adyen";
			adyen = gameObject.AddComponent<Adyen>();
			adyen.EncryptionSucceeded += SuccessHandler;
			adyen.EncryptionFailed += FailureHandler;
		}
		this.freeTrial = freeTrial;
		// Item IDs containing "all" are labelled All Instruments; any other ID shows the current
		// instrument.
		string text = ((!PurchaseItem.ID.Contains("all")) ? ProfileManager.CurrentInstrument.ToString() : "All Instruments");
		CreditCardForm.SetActive(value: true);
		if (freeTrial)
		{
			FreeTrialRoot.SetActive(value: true);
			FreeTrialButtonNotes.SetActive(value: true);
			PremiumPageRoot.SetActive(value: false);
			PremiumButtonNotes.SetActive(value: false);
			PageTitle.text = "Start your free 7-day trial";
			CostOfTrialAmount.text = CurrencyToSymbol[PurchaseItem.Currency] + " 0,00";
			FreeTrialSelectPlanLabel.text = text;
			FreeTrialAmountCharged.text = CurrencyToSymbol[PurchaseItem.Currency] + PurchaseItem.TotalAmount + "*";
			// The end date is today plus 7 days, written with the month name, the day and the
			// year.
			FreeTrialButtonNotes.GetComponent<Text>().text = "Your trial will end on " + DateTime.Today.AddDays(7.0).ToString("MMMM dd, yyyy");
			FreeTrialAmountChargedTitle.text = ((!SubscriptionProductInfo.IsYearlyBilledMonthly(PurchaseItem.ID.ToLower())) ? "Yearly price after free trial:" : "Yearly plan billed monthly:");
		}
		else
		{
			FreeTrialRoot.SetActive(value: false);
			FreeTrialButtonNotes.SetActive(value: false);
			PremiumPageRoot.SetActive(value: true);
			PremiumButtonNotes.SetActive(value: true);
			PageTitle.text = (PurchaseItem.Licensed ? "Get Velnelor Premium+" : "Get Velnelor Premium");
			PremiumSelectPlanLabel.text = text;
			PremiumAmountChargedLabel.text = CurrencyToSymbol[PurchaseItem.Currency] + PurchaseItem.TotalAmount + "*";
			string str = "";
			// Yearly-billed-monthly plans read Monthly because they are charged each month, other
			// yearly plans read Yearly, and everything else reads Monthly.
			str = (SubscriptionProductInfo.IsYearlyBilledMonthly(PurchaseItem.ID.ToLower()) ? "Monthly" : (SubscriptionProductInfo.IsYearly(PurchaseItem.ID.ToLower()) ? "Yearly" : "Monthly"));
			PremiumAmountChargedTitle.text = str + " price*:";
		}
		// Runs after both branches, so for these plans it blanks the trial end-date note written
		// above and replaces the recurring notes.
		if (SubscriptionProductInfo.IsYearlyBilledMonthly(PurchaseItem.ID.ToLower()))
		{
			// This note is only switched on here, and nothing in this class turns it off again.
			if ((bool)VariableDeclarations.Revenue.FreeTrialEnabled)
			{
				FreeTrialYearlyMButtonNotes.GetComponent<Text>().text = "Cancel anytime before " + DateTime.Today.AddDays(7.0).ToString("d MMMM");
				FreeTrialYearlyMButtonNotes.SetActive(value: true);
			}
			FreeTrialButtonNotes.GetComponent<Text>().text = string.Empty;
			FreeTrialRecurringNotes.text = "*Charged every month for the duration of your yearly contract";
			// Keeps the x position and moves the notes to y 0; the two-argument Vector3 sets z to
			// 0.
			FreeTrialRecurringNotes.transform.localPosition = new Vector3(FreeTrialRecurringNotes.transform.localPosition.x, 0f);
			PremiumButtonNotes.GetComponent<Text>().text = "*Charged every month for the duration of your yearly contract";
		}
		SetupPurchaseButtonText();
		// The profile email is prefilled only when it contains '@'.
		if (SingletonBehaviour<ProfileManager>.Instance.Current != null && SingletonBehaviour<ProfileManager>.Instance.Current.Email.Contains("@"))
		{
			EmailInput.text = SingletonBehaviour<ProfileManager>.Instance.Current.Email;
		}
		// The billing details buttons appear only for item IDs containing yearly_m.
		bool active = PurchaseItem.ID.Contains("yearly_m");
		FreeTrialBillingDetailsButton.SetActive(active);
		PremiumBillingDetailsButton.SetActive(active);
	}

	/// <summary>
	/// Picks one of four labels from the two flags: PayPal or card, and trial or not.
	/// </summary>
	public void SetupPurchaseButtonText()
	{
		if (paypal)
		{
			PurchaseButtonLabel.text = ((!freeTrial) ? "Continue with PayPal" : "Start trial with PayPal");
		}
		else
		{
			PurchaseButtonLabel.text = ((!freeTrial) ? "Confirm Purchase" : "Start your free trial");
		}
	}

	/// <summary>
	/// Hides the card form and moves the price block, button and notes up to close the gap.
	/// SetupCreditCardView puts them back at the lower positions. For example, the premium block
	/// moves between y -233 and -494.
	/// </summary>
	public void SetupPaypalView()
	{
		CreditCardForm.SetActive(value: false);
		paypal = true;
		SetupPurchaseButtonText();
		PremiumPageRoot.transform.localPosition = new Vector3(0f, -233f);
		// The trial block keeps its x and changes only y, while the other elements also reset x to
		// 0.
		FreeTrialRoot.transform.localPosition = new Vector3(FreeTrialRoot.transform.localPosition.x, -320f);
		PurchaseButton.transform.localPosition = new Vector3(0f, -420f);
		FreeTrialButtonNotes.gameObject.transform.localPosition = new Vector3(0f, -480f);
		PremiumButtonNotes.gameObject.transform.localPosition = new Vector3(0f, -485f);
	}

	public void SetupCreditCardView()
	{
		CreditCardForm.SetActive(value: true);
		paypal = false;
		SetupPurchaseButtonText();
		PremiumPageRoot.transform.localPosition = new Vector3(0f, -494f);
		FreeTrialRoot.transform.localPosition = new Vector3(FreeTrialRoot.transform.localPosition.x, -585f);
		PurchaseButton.transform.localPosition = new Vector3(0f, -672f);
		FreeTrialButtonNotes.gameObject.transform.localPosition = new Vector3(0f, -710f);
		PremiumButtonNotes.gameObject.transform.localPosition = new Vector3(0f, -715f);
	}

	/// <summary>
	/// Shows the page, stores the item and tracking values, then builds the layout on Instance. The
	/// assignments must come before SetupLayout, which reads PurchaseItem.
	/// </summary>
	public static void SetupAndShowPaymentMenu(ShopItem item, int? lessonIndex, int? adIndex, string adId, string source, bool freeTrial = false)
	{
		Show();
		PurchaseItem = item;
		LessonIndex = lessonIndex;
		AdIndex = adIndex;
		AdId = adId;
		Source = source;
		Instance.SetupLayout(freeTrial);
	}

	/// <summary>
	/// Formats the typed card number into groups of four. It writes back only when the result
	/// differs, so a call with already formatted text changes nothing.
	/// </summary>
	public void CreditCardInputChanged(string newValue)
	{
		string text = UpdateCreditCardInput(newValue);
		if (text != null && text != newValue)
		{
			CCNumberNative.text = text;
		}
	}

	/// <summary>
	/// Checks the fields in order and stops at the first failure, showing a single popup. The email
	/// needs an '@' and a '.', and the card number must pass the Luhn check. The month must parse
	/// to 1–12, and the CVC only has to be non-empty.
	/// </summary>
	private bool ValidateInputFields()
	{
		if (string.IsNullOrEmpty(EmailInput.text) || !EmailInput.text.Contains("@") || !EmailInput.text.Contains("."))
		{
			PortraitErrorPopup.Show("Please enter a valid email address");
			return false;
		}
		if (string.IsNullOrEmpty(FullNameInput.text))
		{
			PortraitErrorPopup.Show("Please enter your full name");
			return false;
		}
		if (!IsValidCreditCardNumber(CardNumberInput.text))
		{
			PortraitErrorPopup.Show("Please enter valid credit card number");
			return false;
		}
		if (!IsInRange(1, 12, ExpirationMonthInput.text))
		{
			PortraitErrorPopup.Show("Please enter valid expiration month");
			return false;
		}
		DateTime now = DateTime.Now;
		// The bounds are inclusive and use the device's local clock: if the year is Y, then Y-1
		// through Y+20 pass, and a two-digit entry such as 27 fails.
		if (!IsInRange(now.Year - 1, now.Year + 20, ExpirationYearInput.text))
		{
			PortraitErrorPopup.Show("Please enter valid expiration year");
			return false;
		}
		if (string.IsNullOrEmpty(CvcInput.text))
		{
			PortraitErrorPopup.Show("Please enter valid CVC");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Takes focus from all six native edit boxes so that none of them keeps the keyboard open.
	/// </summary>
	public void HideNativeKeyboard()
	{
		CardNumberInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
		EmailInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
		FullNameInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
		ExpirationMonthInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
		ExpirationYearInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
		CvcInput.GetComponent<NativeEditBox>().SetFocus(focused: false);
	}

	/// <summary>
	/// Coroutine for leaving the page. It hides the native boxes and the form and shows the waiting
	/// screen. After 0.1 s it switches to landscape, and after another 0.1 s it hides the page.
	/// With startMenu false, the purchase path, it also calls shopManager.AXSYBfB(true) and shows
	/// the premium-purchased menu.
	/// </summary>
	private IEnumerator rotateScreenAndStartMenu(bool startMenu)
	{
		// If either reference is gone it only logs an error, then still rotates and hides the
		// page.
		if (CreditCardForm != null && WaitingScreen != null)
		{
			NativeEditHider[] array = boxHiders;
			foreach (NativeEditHider nativeEditHider in array)
			{
				nativeEditHider.ForceVisibility(visible: false);
			}
			CreditCardForm.SetActive(value: false);
			WaitingScreen.SetActive(value: true);
		}
		else
		{
			Debug.LogError("Code runned twice");
		}
		yield return new WaitForSeconds(0.1f);
		Screen.orientation = ScreenOrientation.Landscape;
		yield return new WaitForSeconds(0.1f);
		Hide();
		if (!startMenu)
		{
			shopManager.AXSYBfB(true);
			PremiumPurchasedMenu.Show();
		}
	}

	/// <summary>
	/// Closes the waiting screen started in OnPurchaseClicked in both cases. On failure the body is
	/// parsed as ErrorResponse and its message is shown.
	/// </summary>
	private void OnPaymentRequestFinished(ApiResponse response)
	{
		GenericWaitingScreen.StopWaiting();
		if (!response.IsSuccess)
		{
			ErrorResponse errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(response.StringResponse);
			PortraitErrorPopup.Show("Purchase failed: " + errorResponse.ResponseData.ErrorMessage);
		}
		else
		{
			ProcessSuccess();
		}
	}

	/// <summary>
	/// Reached from a successful card subscribe response, or as the listener callback on the PayPal
	/// path. Sends a trial or purchase event carrying plan and instrument data, then leaves the
	/// page through rotateScreenAndStartMenu(false).
	/// </summary>
	private void ProcessSuccess()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["plan"] = PurchaseItem.ID;
		dictionary["instrument"] = ProfileManager.CurrentInstrument.ApiString();
		string eventName;
		// Trial events carry no revenue; purchases log the amount and currency, with USD used when
		// Currency is null.
		if (freeTrial)
		{
			FacebookImpl.Instance().LogFreeTrial(PurchaseItem.ID.Contains("_all"));
			eventName = "FreeTrialStarted";
		}
		else
		{
			FacebookImpl.Instance().LogPurchase(PurchaseItem.TotalAmount, PurchaseItem.Currency ?? "USD", dictionary);
			// Currency and revenue are added to the tracked event data only for purchases.
			dictionary["currency"] = PurchaseItem.Currency ?? "USD";
			dictionary["revenue"] = PurchaseItem.TotalAmount;
			eventName = "Purchase";
		}
		string evenData = Prime31.Json.encode(dictionary);
		KochavaUnity.Tracker.SendEvent(eventName, evenData);
		// Runs on the CoroutineRunner singleton, so the coroutine does not depend on this page's
		// GameObject staying active.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(rotateScreenAndStartMenu(startMenu: false));
	}

	/// <summary>
	/// Leaves with startMenu true, so no purchase menu is shown; this coroutine runs on the page
	/// itself.
	/// </summary>
	public override void OnBackPressed()
	{
		StartCoroutine(rotateScreenAndStartMenu(startMenu: true));
	}

	/// <summary>
	/// Handles Adyen's EncryptionSucceeded, where response is the encrypted card token sent as
	/// ptoken. The plan, name, email and platform go with it to /payment/subscribe. freetrial is
	/// sent only in trial mode and rdid only when an id was found, and the reply goes to
	/// OnPaymentRequestFinished.
	/// </summary>
	private void SuccessHandler(string response)
	{
		ApiRequest request = new ApiRequest("/payment/subscribe", HTTPMethods.Post, null);
		string androidRDID = GetAndroidRDID();
		request.AddParameter("gateway", "adyen");
		request.AddParameter("ptoken", response);
		request.AddParameter("plan", PurchaseItem.ID);
		request.AddParameter("full_name", FullNameInput.text);
		request.AddParameter("email", EmailInput.text);
		request.AddParameter("unity_build", "android");
		if (freeTrial)
		{
			request.AddParameter("freetrial", 1);
		}
		if (androidRDID != null)
		{
			request.AddParameter("rdid", androidRDID);
		}
		SetupTrackingParameters(request);
		request.Execute(OnPaymentRequestFinished);
	}

	/// <summary>
	/// Adds only the tracking values that were set; null ones are left out instead of being sent
	/// empty.
	/// </summary>
	private void SetupTrackingParameters(ApiRequest request)
	{
		if (LessonIndex.HasValue)
		{
			request.AddParameter("lessonIndex", LessonIndex.Value);
		}
		if (AdIndex.HasValue)
		{
			request.AddParameter("adIndex", AdIndex.Value);
		}
		if (Source != null)
		{
			request.AddParameter("source", Source);
		}
		if (AdId != null)
		{
			request.AddParameter("adId", AdId);
		}
	}

	/// <summary>
	/// Handles Adyen's EncryptionFailed by closing the waiting screen and showing the message; no
	/// request is sent.
	/// </summary>
	private void FailureHandler(string errorMessage)
	{
		GenericWaitingScreen.StopWaiting();
		PortraitErrorPopup.Show("Purchase failed: " + errorMessage);
	}

	/// <summary>
	/// The PayPal path skips field validation and registers ProcessSuccess as the listener's
	/// callback before checkout starts. The card path clears that callback, leaving
	/// OnPaymentRequestFinished to finish the purchase.
	/// </summary>
	public void OnPurchaseClicked()
	{
		if (paypal)
		{
			subscriptionStateListener.SubscribedCallBack = ProcessSuccess;
			SubscribeWithPaypal();
			return;
		}
		if (!ValidateInputFields())
		{
			return;
		}
		subscriptionStateListener.SubscribedCallBack = null;
		// Closed later by OnPaymentRequestFinished or FailureHandler, or at once below if
		// encryption cannot start.
		GenericWaitingScreen.StartWaiting(null, "Subscribing...");
		int result;
		int result2;
		// Month and year are parsed again as a guard, but the card data is passed on as the
		// original strings.
		if (adyen != null && int.TryParse(ExpirationMonthInput.text, out result) && int.TryParse(ExpirationYearInput.text, out result2))
		{
			adyen.EncryptCardInfo(CardNumberInput.text, FullNameInput.text, ExpirationMonthInput.text, ExpirationYearInput.text, CvcInput.text);
		}
		else
		{
			GenericWaitingScreen.StopWaiting();
		}
	}

	/// <summary>
	/// Asks the server to start PayPal checkout, with no waiting screen. The instrument is "all"
	/// for IDs containing "all", otherwise the current instrument's API string.
	/// </summary>
	private void SubscribeWithPaypal()
	{
		ApiRequest request = new ApiRequest("/payment/subscribe/paypal/process", HTTPMethods.Post, null);
		request.AddParameter("plan_id", PurchaseItem.ID);
		request.AddParameter("freeTrial", freeTrial);
		request.AddParameter("instrument", (!PurchaseItem.ID.Contains("all")) ? ProfileManager.CurrentInstrument.ApiString() : "all");
		request.Execute(OpenPaypalWebPage);
	}

	/// <summary>
	/// On success the redirect address from the body opens in an account web page of the
	/// AndroidPaypal type. On failure the raw body is logged and a generic error is shown.
	/// </summary>
	private void OpenPaypalWebPage(ApiResponse response)
	{
		if (!response.IsSuccess)
		{
			Debug.Log(response.StringResponse);
			PortraitErrorPopup.Show("Unable to Start Paypal Checkout");
			return;
		}
		PaypalRedirectResponse redirectResponse = JsonConvert.DeserializeObject<PaypalRedirectResponse>(response.StringResponse);
		AccountWebPage.Open(AccountWebPage.PageType.AndroidPaypal, new Dictionary<string, object>
		{
			{ "url", redirectResponse.RedirectAddress }
		});
	}

	/// <summary>
	/// Upper-cases only the first character: "piano" becomes "Piano", and null or empty input gives
	/// an empty string.
	/// </summary>
	public static string UCFirst(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return string.Empty;
		}
		char[] array = str.ToCharArray();
		array[0] = char.ToUpper(array[0]);
		return new string(array);
	}

	/// <summary>
	/// Returns the advertising id from Google Play services when ad tracking is not limited. If
	/// that lookup throws, it falls back to the Settings.Secure android_id. If that also throws, it
	/// logs and returns null.
	/// </summary>
	public static string GetAndroidRDID()
	{
		try
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass androidJavaClass2 = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			AndroidJavaObject androidJavaObject2 = androidJavaClass2.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", new object[1] { androidJavaObject });
			// A user with limited ad tracking gets null without the fallback, because the fallback
			// runs only on an exception.
			if (!androidJavaObject2.Call<bool>("isLimitAdTrackingEnabled", new object[0]))
			{
				return androidJavaObject2.Call<string>("getId", new object[0]).ToString();
			}
		}
		catch
		{
			try
			{
				AndroidJavaClass androidJavaClass3 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject androidJavaObject3 = androidJavaClass3.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject androidJavaObject4 = androidJavaObject3.Call<AndroidJavaObject>("getContentResolver", new object[0]);
				AndroidJavaClass androidJavaClass4 = new AndroidJavaClass("android.provider.Settings$Secure");
				return androidJavaClass4.CallStatic<string>("getString", new object[2] { androidJavaObject4, "android_id" });
			}
			catch
			{
				Debug.LogError("PAYMENT: Failed to get advertising id");
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps only ASCII digits, at most 16, with a space before the 5th, 9th and 13th digit. For
	/// example, "4111-1111x1111111122" becomes "4111 1111 1111 1111", and null returns null.
	/// </summary>
	public static string UpdateCreditCardInput(string newValue)
	{
		if (newValue == null)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder();
		int num = 0;
		for (int i = 0; i < newValue.Length; i++)
		{
			// The limit is checked before the next character is read, so the loop stops right
			// after the 16th digit.
			if (num >= 16)
			{
				break;
			}
			if (newValue[i] >= '0' && newValue[i] <= '9')
			{
				if (num > 0 && num % 4 == 0)
				{
					stringBuilder.Append(" ");
				}
				stringBuilder.Append(newValue[i]);
				num++;
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Luhn check over the digits, ignoring every other character. From the right, every second
	/// digit is doubled and the two digits of the product are summed (7 → 14 → 5). The number is
	/// valid when the total ends in 0; for "18", 8 + 1×2 = 10, so it passes.
	/// </summary>
	public static bool IsValidCreditCardNumber(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		return value.Where((char c) => c >= '0' && c <= '9').Reverse().Select((char c, int i) => (c - 48) * ((i % 2 != 0) ? 2 : 1))
			.Sum((int d) => d / 10 + d % 10) % 10 == 0;
	}

	/// <summary>
	/// Inclusive at both ends, and null or non-numeric text gives false; IsInRange(1, 12, "07") is
	/// true, while "13" is false.
	/// </summary>
	public static bool IsInRange(int min, int max, string value)
	{
		if (value == null)
		{
			return false;
		}
		if (!int.TryParse(value, out var result))
		{
			return false;
		}
		return result >= min && result <= max;
	}

	/// <summary>
	/// Opens the payment details page with the item's amount and currency, passing null as the
	/// second argument.
	/// </summary>
	public void ShowPaymentInfoPage()
	{
		PaymentDetailsPageBase<PaymentDetailsVerticalPage>.ShowSelectedPlan(PurchaseItem.TotalAmount, null, PurchaseItem.Currency);
	}
}
