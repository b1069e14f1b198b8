/*
 * Runs a card payment form. A static call stores the plan, prices and currency and opens the menu,
 * and OnEnable builds the labels from those stored values. OnPurchase validates the fields and
 * passes the card data to an Adyen component, whose success event posts the encrypted card to the
 * subscribe endpoint and whose failure event shows an error. A successful response logs trial or
 * purchase analytics, then a coroutine rotates to landscape, closes the menu and marks the account
 * premium. Cancelling runs the same coroutine but skips the premium step.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;

public class AndroidPaymentUI : MonoBehaviour
{
	/// <summary>
	/// Shape of the backend's error body, parsed only when the subscribe request fails; the shown
	/// message comes from the nested "error" key.
	/// </summary>
	public class AdyenResponse
	{
		[JsonProperty( "response_data" )]
		public AdyenResponseData ResponseData { get; set; }
	}

	public class AdyenResponseData
	{
		[JsonProperty( "error_code" )]
		public string ErrorCode { get; set; }

		[JsonProperty( "error" )]
		public string ErrorMessage { get; set; }
	}

	public const string AllInstruments = "All Instruments";

	/// <summary>
	/// Only EUR and USD are mapped, and OnEnable indexes this with PurchaseCurrency, so any other
	/// code, or a null currency, throws there.
	/// </summary>
	public static readonly Dictionary< string, string > CurrencyToSymbol = new Dictionary<string, string>
	{
		{ "EUR", "€" },
		{ "USD", "$" },
	};
	
	public UILabel PlanNamePriceLabel;
	public UILabel purchaseTotalAmountLabel;
	public UILabel purchaseButtonLabel;
	public UILabel titleLabel;
	public UILabel selectPlanLabel;
	public UILabel freeTrialInfoLabel;
	public UILabel amountChargedLabel;
	
	public UIInput cardNumberInput;
	public UIInput emailInput;
	public UIInput fullNameInput;
	public UIInput expirationMonthInput;
	public UIInput expirationYearInput;
	public UIInput cvcInput;
	
	public UIScrollView scrollView;
	
	public GameObject CreditCardLogo;
	
	public GameObject WaitingScreen;
	
	private Adyen adyen;
	
	/// <summary>
	/// These are static so SetupAndShowPaymentMenu can set them before the menu is enabled;
	/// OnEnable, SuccessHandler and the analytics logging all read them.
	/// </summary>
	private static float PurchaseTotalPrice;
	private static float PurchaseMonthPrice;
	private static string PurchaseCurrency;
	private static string PurchasePlan;
	
	EventDelegate onChangedDelegate;

	public void Awake()
	{
		// The delegate is kept in a field so OnDestroy can remove the same instance that is added
		// here.
		onChangedDelegate = new EventDelegate( this.CreditCardInputChanged );
		cardNumberInput.onChange.Add( onChangedDelegate );

		// The back button goes through OnCancel, which rotates and closes the menu without
		// granting premium.
		this.gameObject.GetComponent< PrivarenMenu >().OnBackButtonPressed = this.OnCancel;
	}

	public void OnDestroy()
	{
		if (onChangedDelegate != null)
		{
			cardNumberInput.onChange.Remove( onChangedDelegate );
		}
	}
	
	public void OnUpdate()
	{
	}
	
	public void OnEnable()
	{
		// The Adyen object and its handler subscriptions are created once per instance, so
		// re-enabling the menu does not add duplicate handlers.
		if (this.adyen == null)
		{
			GameObject adyenObject = new GameObject();
			adyenObject.name = "Adyen";
			adyen = adyenObject.AddComponent< Adyen >();
			adyen.EncryptionSucceeded += this.SuccessHandler;
			adyen.EncryptionFailed += this.FailureHandler;
		}
		
		WaitingScreen.SetActive( false );
		
		// For example, currency USD with a total of 59.99 gives "$59.99*".
		purchaseTotalAmountLabel.text = CurrencyToSymbol[ PurchaseCurrency ] + PurchaseTotalPrice.ToString() + "*";
		
		// Fill email address field for user automatically when email menu is opened
		if (ProfileManager.Instance.Current != null && ProfileManager.Instance.Current.Email.Contains("@"))
		{
			emailInput.value = ProfileManager.Instance.Current.Email;
		}
		
		// In trial mode the plan line and plan picker label are hidden, and the button offers the
		// trial instead of naming a plan.
		if (RateAppPopup.ShouldShowRateAppPopup())
		{
			titleLabel.text = "Start your free 7-day trial";

			PlanNamePriceLabel.gameObject.SetActive(false);

			selectPlanLabel.gameObject.SetActive(false);
			freeTrialInfoLabel.gameObject.SetActive(true);
			amountChargedLabel.text = "Amount charged after trial period";

			purchaseButtonLabel.text = "START FREE TRIAL";
			purchaseButtonLabel.fontSize = 30;
		}
		else
		{
			// The label is built in steps: instrument part, then description, then monthly price.
			// For example: "All Instruments, <description> ($4.99)".
			PlanNamePriceLabel.text = string.Empty;
			
			// Set up plan details
			
			if (PurchasePlan.Contains("all"))
			{
				PlanNamePriceLabel.text = AndroidPaymentUI.AllInstruments + ",";
			}
			else if (ProfileManager.Instance.Current != null)
			
				PlanNamePriceLabel.text = AndroidPaymentUI.UCFirst( ProfileManager.CurrentInstrument.ToString() ) + ",";
			
			if (PlansList.PurchasingTrialPlan(PurchasePlan))
			{
				PlanNamePriceLabel.text += " " + PlansList.getTrialDescription(false);
			}
			else
			{
				PlanNamePriceLabel.text += " " + PlansList.getDescription(false);
			}
			
			PlanNamePriceLabel.text += " (" + CurrencyToSymbol[ PurchaseCurrency ] + PurchaseMonthPrice + ")";
		}
	}
	
	public static void SetupAndShowPaymentMenu(string plan, float totalPrice, float monthPrice, string currency)
	{
		PurchaseTotalPrice = totalPrice;
		PurchaseMonthPrice = monthPrice;
		PurchaseCurrency = currency;
		PurchasePlan = plan;

		PrivarenMenuManager.OpenMenu( "AndroidPaymentMenu" );
	}

	private void CreditCardInputChanged()
	{
		// A null result leaves the typed value as it is; any other result replaces the field.
		string validatedCardInput = PaymentUI.UpdateCreditCardInput( cardNumberInput.value );
		
		if (validatedCardInput != null)
		{
			cardNumberInput.value = validatedCardInput;
		}
	}
	
	/// <summary>
	/// Checks run in order and stop at the first failure, so only one error popup is shown. The
	/// email only needs an "@" and a "." anywhere. The year bounds passed to IsInRange are last
	/// year and twenty years ahead.
	/// </summary>
	private bool ValidateInputFields()
	{
		if (String.IsNullOrEmpty(fullNameInput.value))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.MISSING_FULL_NAME );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		if (String.IsNullOrEmpty(emailInput.value) || !emailInput.value.Contains("@") || !emailInput.value.Contains("."))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.EMAIL_INVALID );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		if (!PaymentUI.IsValidCreditCardNumber(cardNumberInput.value))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.CREDIT_CARD_NUMBER_INVALID );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		if (!PaymentUI.IsInRange(1, 12, expirationMonthInput.value))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.CREDIT_CARD_NUMBER_EXP_MONTH_INVALID );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		DateTime now = DateTime.Now;
		if (!PaymentUI.IsInRange(now.Year - 1, now.Year + 20, expirationYearInput.value))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.CREDIT_CARD_NUMBER_EXP_YEAR_INVALID );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		if (String.IsNullOrEmpty(cvcInput.value))
		{
			MobileErrorPopup.LoadMessages( PaymentErrorMessage.CREDIT_CARD_NUMBER_CVC_INVALID );
			MobileErrorPopup.Show();
			
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// On failure, the body is parsed as AdyenResponse and its error text is shown. On success, the
	/// event is logged and the closing coroutine starts.
	/// </summary>
	private void OnPaymentRequestFinished( ApiResponse response )
	{
		GenericWaitingScreen.StopWaiting( this.gameObject );

		if (!response.IsSuccess)
		{
			// Show Message from Backend here
			AdyenResponse adyenResponse = JsonConvert.DeserializeObject< AdyenResponse >( response.StringResponse );
			PortraitErrorPopup.Show( "Purchase failed: " + adyenResponse.ResponseData.ErrorMessage );
			return;
		}

		var paramMap = new Dictionary< string, object >();
		paramMap["plan"] = PurchasePlan;
		paramMap["instrument"] = InstrumentEx.ApiString( ProfileManager.CurrentInstrument );
		string loggedEvent = string.Empty;

		// This is the same trial test as OnEnable, so it decides whether this counts as a free
		// trial or a paid purchase. LogFreeTrial is told whether the plan name contains "_all".
		if (RateAppPopup.ShouldShowRateAppPopup())
		{
			// Log Trial
			SingularSDK.Instance().LogFreeTrial( PurchasePlan.Contains("_all") );
			loggedEvent = "FreeTrialStarted";
		}
		else
		{
			// Log Purchase
			SingularSDK.Instance().LogPurchase( PurchaseTotalPrice, PurchaseCurrency ?? "USD", paramMap );
			
			// Currency and revenue are added only after LogPurchase, so only the later analytics
			// event carries them. A null currency falls back to "USD".
			paramMap["currency"] = PurchaseCurrency ?? "USD";
			paramMap["revenue"] = PurchaseTotalPrice;
			loggedEvent = "Purchase";
		}

		// Kochava logging
		var kochavaDataJson = Prime31.Json.encode(paramMap);
		Kochava.FireEvent(loggedEvent, kochavaDataJson);
		
		this.StartCoroutine(this.rotateScreenAndStartMenu());
	}

	/// <summary>
	/// Shows the waiting screen, waits 0.2 s, requests landscape, waits 0.5 s more, then closes the
	/// menu. Premium is granted and the purchased menu shown only when skipPurchase is false.
	/// </summary>
	IEnumerator rotateScreenAndStartMenu(bool skipPurchase = false)
	{
		WaitingScreen.SetActive( true );
		yield return new WaitForSeconds( .2f );
		
		Screen.orientation = ScreenOrientation.Landscape;
		yield return new WaitForSeconds( .5f );
		
		PrivarenMenuManager.CloseMenu( "AndroidPaymentMenu" );

		if (skipPurchase == false)
		{
			// Mark User as premium
			TimedPurchaseManager.AvailablePremiumAccount( true );
			PremiumPurchasedMenu.Show(null);
		}
	}
	
	public void OnCancel()
	{
		StartCoroutine(this.rotateScreenAndStartMenu(true));
	}

	private void SuccessHandler(string encryptedCard)
	{
		// Runs after a successful encryption. The encrypted card is sent as ptoken, together with
		// the plan, name and email from the form.
		ApiRequest request = new ApiRequest( "/payment/subscribe", HTTPMethods.Post, null, true );
		string rdid = GetAndroidRDID();

		request.AddField( "gateway", "adyen" );
		request.AddField( "ptoken", encryptedCard );
		request.AddField( "plan", PurchasePlan );
		request.AddField( "full_name", fullNameInput.value );
		request.AddField( "email", emailInput.value );
		request.AddField( "unity_build", "android" );

		// check if it is a trial purchase, 
		if (RateAppPopup.ShouldShowRateAppPopup())
		{
			// The freetrial field is sent only in trial mode, and rdid is sent only when an id
			// could be read.
			request.AddField( "freetrial", 1 );
		}

		if( rdid != null )
		{
			request.AddField( "rdid", rdid );
		}
		
		request.Execute( this.OnPaymentRequestFinished );
	}
	
	private void FailureHandler(string message)
	{
		GenericWaitingScreen.StopWaiting( this.gameObject );
		PortraitErrorPopup.Show( "Purchase failed: " + message );
	}
	
	public void OnPurchase()
	{
		if (!ValidateInputFields())
		{
			return;
		}
		
		int month;
		int year;
		
		// The parsed month and year only gate the call; the raw strings are what get encrypted.
		// Nothing happens if the Adyen object is missing.
		if (this.adyen != null && int.TryParse(expirationMonthInput.value, out month) && int.TryParse(expirationYearInput.value, out year))
			this.adyen.EncryptCardInfo( cardNumberInput.value, fullNameInput.value, expirationMonthInput.value, expirationYearInput.value, cvcInput.value );
	}
	
	/// <summary>
	/// Upper-cases only the first character, so "piano" becomes "Piano". Null or empty input gives
	/// an empty string.
	/// </summary>
	public static string UCFirst( string aText ) {
		if (string.IsNullOrEmpty(aText))
			return string.Empty;
		var tmp = aText.ToCharArray();
		tmp[0] = char.ToUpper(tmp[0]);
		return new string(tmp);
	}
	
	/// <summary>
	/// Returns the advertising id, or null when limit ad tracking is on. Only if the lookup throws
	/// does it fall back to the settings android_id. If that throws too, it logs an error and
	/// returns null.
	/// </summary>
	public static string GetAndroidRDID() {
		try {
			AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass AdvertisingIdClient = new AndroidJavaClass ("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			AndroidJavaObject info = AdvertisingIdClient.CallStatic<AndroidJavaObject> ("getAdvertisingIdInfo", currentActivity);
			if (!info.Call<bool>("isLimitAdTrackingEnabled")) {
				return info.Call<string>("getId").ToString();
			}
		} catch (Exception e) {
			try {
				AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
				AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
				return secure.CallStatic<String>("getString", contentResolver, "android_id");
			} catch (Exception e2) {
				Debug.LogError ( "PAYMENT: Failed to get advertising id" );
			}
		}
		return null;
	}
}
