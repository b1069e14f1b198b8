/*
 * Drives a payment menu with two modes: a card form for new subscribers and an upgrade summary for
 * existing premium subscribers. SetupAndShowPaymentMenu stores the plan, prices and currency in
 * static fields, and OnEnable later reads them to fill the labels, so that call must come first.
 * The subscribe path validates the form in OnPurchase, posts the card details and handles the
 * reply in OnPaymentRequestFinished. The upgrade path fetches a preview in FetchUpgradeInfo,
 * displays it through ShowUpgradeInfo and posts the upgrade when OnUpgrade runs. Payment-update
 * notifications reach OnIncomingNotification, which completes either flow.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;

public class PaymentUI : MonoBehaviour
{
    public GameObject subscribeRoot;
    public GameObject upgradeRoot;

    public UIInput inputFullName;
    public UIInput inputEmail;
    public UIInput inputCardNumber;
    public UIInput inputCardExpMonth;
    public UIInput inputCardExpYear;
    public UIInput inputCardCvc;

    public UILabel purchaseItemLabel;
    public UILabel purchaseTotalAmountLabel;
    public UILabel purchaseMonthAmountLabel;

    public UISprite creditCardLogoVisa;
    public UISprite creditCardLogoMasterCard;
    public UISprite creditCardLogoAmericanExpress;

    /// <summary>
    /// Static, so every instance shares them. SetupAndShowPaymentMenu sets all four, and
    /// FinalizeSubscribeToPremium also overwrites PurchasePlan; OnEnable and OnUpgrade read
    /// whatever was stored last.
    /// </summary>
    static float PurchaseTotalPrice;
    static float PurchaseMonthPrice;
    static string PurchaseCurrency;
    static string PurchasePlan;

    public GameObject upgradeCCVisa;
    public GameObject upgradeCCMasterCard;
    public GameObject upgradeCCAmEx;

    public UILabel upgradeCCNumber;
    public UILabel upgradeNewPlanValue;
    public UILabel upgradeNewPlanDeductionValue;
    public UILabel upgradeRemainingFromCurrentPlanValue;
    public UILabel upgradeChargedValue;
    public UILabel upgradeSmallText;
    public UILabel upgradeCurrentPeriodEnd;

    /// <summary>
    /// Shape of the upgrade preview reply, bound through the JsonProperty names. The amounts arrive
    /// in hundredths and are divided by 100 in ShowUpgradeInfo; Currency has no attribute, so it
    /// binds by its member name.
    /// </summary>
    public class UpgradePreviewData
    {
        [JsonProperty("current_plan_name")]
        public string CurrentPlanName;

        [JsonProperty("current_plan_amount")]
        public float CurrentPlanAmount;

        public string Currency;

        [JsonProperty("new_plan_name")]
        public string NewPlanName;

        [JsonProperty("new_plan_amount")]
        public float NewPlanAmount;

        [JsonProperty("new_plan_full_amount")]
        public float NewPlanFullAmount;

        [JsonProperty("current_period_end")]
        public DateTime CurrentPeriodEndDate;
        /// <summary>
        /// Display text filled by OnUpgradeInfoResponse from CurrentPeriodEndDate: the full month
        /// name, a two-digit day, a four-digit year and a trailing period.
        /// </summary>
        public string CurrentPeriodEnd;

        [JsonProperty("card_number_last4")]
        public string LastFourDigits;

        [JsonProperty("card_brand")]
        public string CreditCardBrand;
    }

    /// <summary>
    /// Kept so that OnDestroy removes the same delegate instance that Awake added to the
    /// card-number input.
    /// </summary>
    private EventDelegate onChangedDelegate;
    public void Awake()
    {
        onChangedDelegate = new EventDelegate (CreditCardInputChanged);
        inputCardNumber.onChange.Add (onChangedDelegate);

        // Passes on only payment-update data notifications; AddTo disposes the subscription
        // together with this component.
        IncomingNotificationsService.IncomingNotifications
            .OfType<IncomingNotificationBase, DataNotification<PaymentUpdateNotification>>()
            .Subscribe(OnIncomingNotification)
            .AddTo(this);
    }

    public void OnDestroy()
    {
        if (onChangedDelegate != null) {
            inputCardNumber.onChange.Remove (onChangedDelegate);
        }
    }

    public void OnEnable ()
    {
        // Premium subscribers get the upgrade flow, but upgradeRoot stays hidden until the preview
        // data arrives.
        bool isUpgrade = SingletonBehaviour<ProfileManager>.Instance.Current.IsPremiumSubscriber();

        subscribeRoot.SetActive (!isUpgrade);
        upgradeRoot.SetActive (false);

        inputFullName.value = string.Empty;
        inputEmail.value = string.Empty;
        inputCardNumber.value = string.Empty;
        inputCardExpMonth.value = string.Empty;
        inputCardExpYear.value = string.Empty;
        inputCardCvc.value = string.Empty;

        // Null dims all three card logos.
        HighlightCreditCardLogo (null);



        // Underscores become spaces, so "yearly_plan" shows as "yearly plan". PurchasePlan must
        // already be set here, or Replace is called on null.
        purchaseItemLabel.text = PurchasePlan.Replace ('_', ' ');
        // The floats are concatenated with default formatting, so 9.5 shows as "9.5" rather than
        // "9.50".
        purchaseTotalAmountLabel.text = PurchaseCurrency + " " + PurchaseTotalPrice + "*";
        purchaseMonthAmountLabel.text = PurchaseCurrency + " " + PurchaseMonthPrice + " / month";

        upgradeCCVisa.SetActive (false);
        upgradeCCMasterCard.SetActive (false);
        upgradeCCAmEx.SetActive (false);

        upgradeCCNumber.text = string.Empty;
        upgradeNewPlanValue.text = string.Empty;
        upgradeNewPlanDeductionValue.text = string.Empty;
        upgradeRemainingFromCurrentPlanValue.text = string.Empty;
        upgradeChargedValue.text = string.Empty;
        upgradeSmallText.text = string.Empty;
        upgradeCurrentPeriodEnd.text = string.Empty;

        if (isUpgrade) {
            FetchUpgradeInfo (PurchasePlan);
        }
    }

    public void OnCancel()
    {
        PrivarenMenuManager.CloseMenu ("PaymentMenu");
    }

    public void OnPurchase()
    {
        // ValidateInputFields shows its own error dialog, so a failure here only returns.
        if (!ValidateInputFields ()) {
            return;
        }

        // The waiting screen stays up until OnPaymentRequestFinished stops it.
        GenericWaitingScreen.StartWaiting (gameObject, "Processing payment...", true, false);

        var request = new FetchPrivarenAPIRequest ("/payment/subscribe/standalone", HTTPMethods.Post);
        request.AppendPOST ("plan", PurchasePlan);
        request.AppendPOST ("full_name", inputFullName.value);
        request.AppendPOST ("email", inputEmail.value);
        // Sent as the field holds it, including the spaces that UpdateCreditCardInput inserted.
        request.AppendPOST ("card_number", inputCardNumber.value);
        request.AppendPOST ("card_exp_month", inputCardExpMonth.value);
        request.AppendPOST ("card_exp_year", inputCardExpYear.value);
        request.AppendPOST ("card_cvc", inputCardCvc.value);

        request.Execute (OnPaymentRequestFinished);
    }

    /// <summary>
    /// Stores the purchase details for OnEnable, then either logs an analytics event when the
    /// web-payment testing flag is on, or opens the in-app menu when it is off. The free-trial
    /// action is chosen only when the caller allows a trial and the profile has not had one.
    /// Premium subscribers are logged as an upgrade, without currency or instrument.
    /// </summary>
    public static void SetupAndShowPaymentMenu(string plan, float totalPrice, float monthPrice, string currency, bool allowFreeTrial)
    {
        PurchaseTotalPrice = totalPrice;
        PurchaseMonthPrice = monthPrice;
        PurchaseCurrency = currency;
        PurchasePlan = plan;

        if (TestingFeatures.WebPaymentPages.IsEnabled)
        {
            var analyticsParams = new AnalyticsParams (false);
            analyticsParams ["plan"] = plan;
            if (SingletonBehaviour<ProfileManager>.Instance.Current.IsPremiumSubscriber ()) {
                PaymentAnalytics.PlanChangedByAd (PaymentAnalytics.PlanChangedByAdAction.UpgradeSubscription, analyticsParams);
            } else {
                analyticsParams ["currency"] = currency;
                analyticsParams ["instrument"] = ProfileManager.CurrentInstrument.ApiString ();
                var action = (allowFreeTrial && !SingletonBehaviour<ProfileManager>.Instance.Current.HadFreeTrial) ? PaymentAnalytics.PlanChangedByAdAction.FreeTrial : PaymentAnalytics.PlanChangedByAdAction.Subscribe;
                PaymentAnalytics.PlanChangedByAd (action, analyticsParams);
            }
        }
        else
        {
            PrivarenMenuManager.OpenMenu ("PaymentMenu");
        }
    }

    public static void ClearPaymentMenuResources ()
    {
    }

    /// <summary>
    /// Keeps only digits, stops after 16 of them, and puts a space before every group of four after
    /// the first. For example "4111-1111 1111 11112" becomes "4111 1111 1111 1111", and the
    /// seventeenth digit is dropped. Input with no digits gives an empty string; null gives null,
    /// which the caller treats as "no update".
    /// </summary>
    static public string UpdateCreditCardInput(string input)
    {
        if(input == null)
        {
            return null;
        }

        var field = new StringBuilder();

        int numDigits = 0;

        for (int j = 0; j < input.Length; ++j)
        {
            if (numDigits >= 16)
            {
                // parse over 16 chars, ignore
                break;
            }

            if (input[j] >= '0' && input[j] <= '9')
            {
                // Add space after every 4 characters
                if (numDigits > 0 && numDigits % 4 == 0)
                {
                    field.Append(" ");
                }

                field.Append(input[j]);
                numDigits++;
            }
        }

        return field.ToString();
    }

    /// <summary>
    /// Always stops the waiting screen first. On success it only records the subscription; this
    /// handler does not close the menu.
    /// </summary>
    private void OnPaymentRequestFinished(PrivarenAPIResponse response)
    {
        GenericWaitingScreen.StopWaiting (gameObject);

        if (!response.IsSuccess) {
            GenericErrorPopup.Show ("Purchase failed: " + response.ToString ());
            return;
        }

        FinalizeSubscribeToPremium ();
    }

    /// <summary>
    /// Called both from the request callback and from the "subscribed" notification. It replaces
    /// PurchasePlan with the profile's premium plan before logging that plan's name.
    /// </summary>
    private static void FinalizeSubscribeToPremium()
    {
        PurchasePlan = SingletonBehaviour<ProfileManager>.Instance.Current.PremiumPlan;

        var analyticsParams = new AnalyticsParams(false);
        analyticsParams.AddParameter("plan", SingletonBehaviour<ProfileManager>.Instance.GetPlanName(PurchasePlan));
        SessionMetrics.QueueEvent("Subscribed", analyticsParams);
    }

    /// <summary>
    /// Checks the fields in order and stops at the first failure, so only one error dialog appears
    /// at a time. The email check only requires both an "@" and a "." somewhere in the text.
    /// </summary>
    private bool ValidateInputFields()
    {
        if (string.IsNullOrEmpty (inputFullName.value)) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.MISSING_FULL_NAME);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        if (string.IsNullOrEmpty (inputEmail.value) || !inputEmail.value.Contains ("@") || !inputEmail.value.Contains (".")) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.EMAIL_INVALID);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        if (!IsValidCreditCardNumber (inputCardNumber.value)) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.CREDIT_CARD_NUMBER_INVALID);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        if (!IsInRange (1, 12, inputCardExpMonth.value)) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.CREDIT_CARD_NUMBER_EXP_MONTH_INVALID);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        // The year window follows the local clock: in year Y, the values Y-1 through Y+20 pass, so
        // a two-digit entry such as "27" fails.
        DateTime now = DateTime.Now;

        if (!IsInRange (now.Year - 1, now.Year + 20, inputCardExpYear.value)) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.CREDIT_CARD_NUMBER_EXP_YEAR_INVALID);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        // The CVC is only checked for being non-empty.
        if (string.IsNullOrEmpty (inputCardCvc.value)) {
            ErrorDialog.DisplayErrorMessage (ErrorCode.CREDIT_CARD_NUMBER_CVC_INVALID);
            ErrorDialog.ShowErrorDialog ();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ignores non-digits and walks the remaining digits from the right, doubling every second one.
    /// Each product is reduced to the sum of its digits (16 becomes 1+6), and everything is added
    /// up. For "79927398713" the undoubled digits sum to 42 and the doubled ones to 2+7+6+4+9=28,
    /// giving 70.
    /// </summary>
    public static bool IsValidCreditCardNumber(string str)
    {
        if (string.IsNullOrEmpty(str)) {
            return false;
        }

        // From https://en.wikipedia.org/wiki/Luhn_algorithm
        // should not work for 0000 0000 0000 0000, but is anyway an invalid credit card number

        var digits = str
            .Where (i => i >= '0' && i <= '9')
            .Reverse()
            .Select((i, j) => (i - '0') * (j % 2 == 0 ? 1 : 2))
            .Select (i => i / 10 + i % 10)
            .Sum();

        // The number is accepted when the total is a multiple of 10. A non-empty string with no
        // digits sums to 0, so it also passes.
        return digits % 10 == 0;
    }

    /// <summary>
    /// Inclusive at both ends. Null, or anything int.TryParse rejects such as "" or "3a", returns
    /// false; "07" parses as 7.
    /// </summary>
    public static bool IsInRange(int val0, int val1, string str)
    {
        if (str == null) {
            return false;
        }

        int val;
        if (!int.TryParse (str, out val)) {
            return false;
        }

        return val >= val0 && val <= val1;
    }

    /// <summary>
    /// Runs on each change to the card field: it reformats the typed number in place and updates
    /// the logos from its leading digits.
    /// </summary>
    private void CreditCardInputChanged()
    {
        string newValue = UpdateCreditCardInput (inputCardNumber.value);
        if (newValue != null) {
            HighlightCreditCardLogo (newValue);
            inputCardNumber.value = newValue;
        }
    }

    /// <summary>
    /// Highlights at most one logo, based on the first two characters, and sets the others to half
    /// alpha. A leading "4" means Visa, "50" to "55" MasterCard, and "34" or "37" American Express.
    /// Null, fewer than two characters or any other prefix leaves all three dimmed, so a lone "4"
    /// is not highlighted yet.
    /// </summary>
    private void HighlightCreditCardLogo(string str)
    {
        Color alpha = new Color (1, 1, 1, 0.5f);

        bool isVisa = false;
        bool isMasterCard = false;
        bool isAmEx = false;

        if (string.IsNullOrEmpty (str) || str.Length < 2) {
            isVisa = false;
            isMasterCard = false;
            isAmEx = false;
        } else if (str [0] == '4') {
            isVisa = true;
            isMasterCard = false;
            isAmEx = false;
        } else if (str [0] == '5' && str[1] >= '0' && str[1] <= '5') {
            isVisa = false;
            isMasterCard = true;
            isAmEx = false;
        } else if (str [0] == '3') {
            if (str [1] == '4' || str [1] == '7') {
                isVisa = false;
                isMasterCard = false;
                isAmEx = true;
            }
        }

        creditCardLogoVisa.color = isVisa ? Color.white : alpha;
        creditCardLogoMasterCard.color = isMasterCard ? Color.white : alpha;
        creditCardLogoAmericanExpress.color = isAmEx ? Color.white : alpha;
    }

    private void FetchUpgradeInfo(string subscriptionType)
    {
        // Stopped in OnUpgradeInfoResponse.
        GenericWaitingScreen.StartWaiting (gameObject, "Loading...", true, false);

        var request = new FetchPrivarenAPIRequest ("/payment/upgrade/standalone/preview", HTTPMethods.Post);
        request.AppendPOST ("plan", subscriptionType);
        // The runtime platform enum name, for example "WindowsPlayer", is sent along with the
        // plan.
        request.AppendPOST ("unity_build", Application.platform.ToString());

        request.Execute<UpgradePreviewData> (OnUpgradeInfoResponse);
    }

    private void OnUpgradeInfoResponse(PrivarenAPIResponse<UpgradePreviewData> response)
    {
        GenericWaitingScreen.StopWaiting (gameObject);

        // Without a preview there is nothing to show, so the menu closes before the error pops up.
        if (!response.IsSuccess) {
            PrivarenMenuManager.CloseMenu ("PaymentMenu");
            GenericErrorPopup.Show ("Plan upgrade not available. Please try again later.");
            return;
        }

        var data = response.Data;
        data.CurrentPeriodEnd = data.CurrentPeriodEndDate.ToString ("MMMM dd, yyyy") + ".";

        ShowUpgradeInfo (data);
    }

    /// <summary>
    /// Divides the three amounts by 100 in place, so each data object must pass through here only
    /// once. For example, current -500, new 1200 and full 2000 become -5.00, 12.00 and 20.00. The
    /// deduction is then 20.00-12.00=8.00, the remaining line reads "− 5.00", and the charged value
    /// is 12.00+(-5.00)=7.00.
    /// </summary>
    private void ShowUpgradeInfo(UpgradePreviewData data)
    {
        data.CurrentPlanAmount /= 100.0f;
        data.NewPlanAmount /= 100.0f;
        data.NewPlanFullAmount /= 100.0f;

        var newPlanDeduction = data.NewPlanFullAmount - data.NewPlanAmount;

        var totalCharged = data.NewPlanAmount + data.CurrentPlanAmount;

        upgradeNewPlanValue.text = data.Currency + " " + data.NewPlanFullAmount.ToString ("0.00");
        // The prefix is a Unicode minus sign, not a hyphen.
        upgradeNewPlanDeductionValue.text = "− " + newPlanDeduction.ToString ("0.00");
        upgradeRemainingFromCurrentPlanValue.text = "− " + (-data.CurrentPlanAmount).ToString ("0.00");
        upgradeChargedValue.text = data.Currency + " " + totalCharged.ToString ("0.00");
        upgradeCurrentPeriodEnd.text = data.CurrentPeriodEnd;

        upgradeCCNumber.text = "**** **** **** " + data.LastFourDigits;

        // Each icon is matched by a lowercase substring; a brand that matches none leaves all
        // three icons hidden.
        upgradeCCVisa.SetActive (data.CreditCardBrand.ToLower().Contains ("visa"));
        upgradeCCMasterCard.SetActive (data.CreditCardBrand.ToLower().Contains ("master"));
        upgradeCCAmEx.SetActive (data.CreditCardBrand.ToLower().Contains ("american"));

        upgradeSmallText.text = "*This is a recurring payment agreement. Next time you wil be charged full plan price " + data.Currency + " " + data.NewPlanFullAmount.ToString ("0.00");

        // Revealed only after every label has been filled.
        upgradeRoot.SetActive (true);
    }

    /// <summary>
    /// Upgrades to the plan last stored by SetupAndShowPaymentMenu.
    /// </summary>
    public void OnUpgrade()
    {
        Upgrade (PurchasePlan);
    }

    private void Upgrade(string subscriptionType)
    {
        GenericWaitingScreen.StartWaiting (gameObject, "Processing upgrade...", true, false);

        var request = new FetchPrivarenAPIRequest ("/payment/upgrade/standalone", HTTPMethods.Post);
        request.AppendPOST ("plan", subscriptionType);
        request.AppendPOST ("unity_build", Application.platform.ToString());

        request.Execute (OnUpgradeResponse);
    }

    /// <summary>
    /// On success this handler does nothing more; OnIncomingNotification handles the "upgraded"
    /// notification.
    /// </summary>
    private void OnUpgradeResponse(PrivarenAPIResponse response)
    {
        GenericWaitingScreen.StopWaiting (gameObject);

        if (!response.IsSuccess) {
            GenericErrorPopup.Show ("Failed to upgrade plan");
            return;
        }
    }

    /// <summary>
    /// Other notification types are ignored. "subscribed" also records the subscription, and both
    /// handled types report receipt verification as successful.
    /// </summary>
    private void OnIncomingNotification(DataNotification<PaymentUpdateNotification> notification)
    {
        switch (notification.Data.Type) {
            case "subscribed":
                FinalizeSubscribeToPremium();
                InAppBillingValidation.OnReceiptVerificationComplete (true);
                break;

            case "upgraded":
                InAppBillingValidation.OnReceiptVerificationComplete (true);
                break;
        }
    }
}
