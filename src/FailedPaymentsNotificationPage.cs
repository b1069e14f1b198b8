/*
 * Shows a popup about a failed subscription payment and offers to fix it. Open records the
 * caller's settings, clears the texts and requests the user's subscription; the response decides
 * between PayPal and card wording. The profile's incident value decides minor or severe wording. A
 * background image for the current instrument is downloaded separately and applied when it
 * decodes. DoAction sends the user to the matching payment page, and back navigation runs the
 * caller's callback. Static helpers check whether the popup is needed, close it, or open the
 * payment page without showing the popup.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class FailedPaymentsNotificationPage : AnimatedMenuPage<FailedPaymentsNotificationPage>
{
    public RawImage DownloadedBgTexture;

    public Text Header;

    public Text Message;

    public Text Button;

    public Text CloseButton;

    public GameObject TopCloseButton;

    public GameObject DefaultImage;

    public GameObject AdImage;

    public class SubscriptionInfo
    {
        /// <summary>
        /// Maps the JSON field payment_method; any value other than exactly "paypal" is treated as
        /// card payment.
        /// </summary>
        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }
    }

    private const string CreditCardMinorIncidentMessage = "We just tried to process your payment, but unfortunately your card has been declined. To keep your access to Privaren Premium, please update your payment method.";

    private const string CreditCardSevereIncidentMessage = "We just tried to process your payment, but unfortunately your card has been declined after many attempts. Your Premium access has been blocked. To unlock Premium, please update your payment method.";

    private const string PayPalMinorIncidentMessage = "We just tried to process your payment, but unfortunately your PayPal transaction has been declined. To keep your access to Privaren Premium, please contact the PayPal support to resolve the issue.";

    private const string PayPalSevereIncidentMessage = "We just tried to process your payment, but unfortunately your PayPal transaction has been declined. To keep on rocking with Privaren Premium, please contact the PayPal support to resolve the issue.";

    private const string CreditCardAdMessage = "Your free lesson time for today is up. To unlock unlimited lesson time with Privaren Premium, please update your payment method by clicking the button below.";

    private const string PayPalAdMessage = "Your free lesson time for today is up. To unlock unlimited lesson time with Privaren Premium, please contact the PayPal support to resolve the payment issue.";

    private const string CreditCardMinorIncidentCloseMessage = "Update within the next 3 days";

    private const string PayPalMinorIncidentCloseMessage = "Later, I understand I might lose Premium access";

    private const string SevereIncidentCloseMessage = "Continue with a free version";

    private const string AdCloseMessage = "Continue with a free version";

    private const string CreditCardActionMessage = "Update payment method now";

    private const string PayPalActionMessage = "Go to your PayPal account";

    private const string DefaultTitle = "Uh oh, looks like there is a problem";

    private const string AdTitle = "Your free lesson time for today is up";

    private const string SubscriptionEndpoint = "/users/profile/subscription";

    private bool isPaypal;

    private Action callback;

    private bool fromAd;

    private string source;

    public static void Show(string trackingSource, Action onClosed = null, bool isFromAd = false, bool showTopCloseButton = true)
    {
        CreateInstance(null).Open(onClosed, isFromAd, showTopCloseButton, trackingSource);
    }

    /// <summary>
    /// True for any non-empty incident value, whatever its severity.
    /// </summary>
    public static bool ShouldBeShown()
    {
        return !string.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.PaymentIncident);
    }

    public static void ShowPaymentUpdatePage()
    {
        ApiRequest request = new ApiRequest(SubscriptionEndpoint, BestHTTP.HTTPMethods.Get, null, true);
        request.Execute<SubscriptionInfo>(OnSubscriptionFetchedForPaymentUpdatePage);
    }

    public static void OnSubscriptionFetchedForPaymentUpdatePage(ApiResponse<SubscriptionInfo> result)
    {
        // A failed request counts as card payment, so the user still reaches the in-app payment
        // editor.
        bool isPaypal = result.IsSuccess && result.Data.PaymentMethod == "paypal";
        OpenPaymentUpdatePage(isPaypal);
    }

    private static void OpenPaymentUpdatePage(bool usePaypal)
    {

        // PayPal users are sent to an external site in the browser; everyone else gets the in-app
        // account page for editing the payment method.
        if (usePaypal)
        {
            Application.OpenURL("http://www.paypal.com/myaccount/settings/");
            return;
        }
        
        AccountWebPage.Open(AccountWebPage.PageType.EditPaymentMethod, null);
    }

    public static void Hide()
    {
        // Casting to UnityEngine.Object uses Unity's equality, so a destroyed instance is also
        // treated as absent.
        if ((UnityEngine.Object)Instance == (UnityEngine.Object)null)
        {
            return;
        }
        Instance.Close();
    }

    public void Open(Action onClosed, bool isFromAd, bool showTopCloseButton, string trackingSource)
    {
        base.Open();
        // These fields are read later by the subscription response handler and by the analytics
        // data, so they are stored before the fetch starts.
        callback = onClosed;
        fromAd = isFromAd;
        source = trackingSource;
        TopCloseButton.SetActive(showTopCloseButton);
        FetchSubscriptionStatus();
        SetupBackground();
        // Same wording as AdTitle and DefaultTitle.
        Header.text = isFromAd ? "Your free lesson time for today is up" : "Uh oh, looks like there is a problem";
        AdImage.SetActive(isFromAd);
        DefaultImage.SetActive(!isFromAd);
    }

    public void FetchSubscriptionStatus()
    {
        // Texts stay empty until the response arrives, so stale wording is never shown while the
        // request is pending.
        Message.text = string.Empty;
        Button.text = string.Empty;
        CloseButton.text = string.Empty;
        ApiRequest request = new ApiRequest(SubscriptionEndpoint, BestHTTP.HTTPMethods.Get, null, true);
        request.Execute<SubscriptionInfo>(FinishedFetchingSubscriptionInfo);
    }

    private bool IsMinorIncident()
    {
        
        string PaymentIncident = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.PaymentIncident;
        // Null or empty counts as minor; any other value than "minor" is severe. For example
        // "severe" returns false.
        return string.IsNullOrEmpty(PaymentIncident) || PaymentIncident == "minor";
    }

    private void FinishedFetchingSubscriptionInfo(ApiResponse<SubscriptionInfo> result)
    {
        // Read from the profile at response time, not from the fetched data.
        bool isMinorIncident = IsMinorIncident();
        if (result.IsSuccess && result.Data.PaymentMethod == "paypal")
        {
            isPaypal = true;
            if (!fromAd)
            {
                Message.text = (isMinorIncident ? PayPalMinorIncidentMessage : PayPalSevereIncidentMessage);
            }
            else
            {
                Message.text = PayPalAdMessage;
            }
            Button.text = PayPalActionMessage;
            CloseButton.text = (isMinorIncident ? PayPalMinorIncidentCloseMessage : "Continue with a free version");
        }
        else
        {
            if (!fromAd)
            {
                Message.text = (isMinorIncident ? CreditCardMinorIncidentMessage : CreditCardSevereIncidentMessage);
            }
            else
            {
                Message.text = CreditCardAdMessage;
            }
            Button.text = CreditCardActionMessage;
            CloseButton.text = (isMinorIncident ? CreditCardMinorIncidentCloseMessage : "Continue with a free version");
        }
        // From an ad, the close button always offers the free version, overriding the
        // severity-based text set above.
        if (fromAd)
        {
            CloseButton.text = "Continue with a free version";
        }
        // Logged after isPaypal is settled so the tracked payment method matches the shown texts.
        Analytics.LogEvent("Payment Incident PopUp", GetTrackData());
    }

    private void SetupBackground()
    {
        // The path is relative and resolved against the base URL passed as the third argument.
        ApiRequest request = new ApiRequest(GetInstrumentBackgroundURL(), BestHTTP.HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl + "/", false);
        request.Execute(SetupDownloadedBackground);
    }

    private void SetupDownloadedBackground(ApiResponse result)
    {
        if (result.IsSuccess)
        {
            // A zero-size texture is only a container; LoadImage resizes it to the decoded image.
            Texture2D texture2D = new Texture2D(0, 0);
            bool flag = texture2D.LoadImage(result.RawResponse);
            if (flag)
            {
                DownloadedBgTexture.texture = texture2D;
                // Sized for a reference width of 1334 and a height scaled by screen aspect: on a
                // 1080×1920 portrait screen the target is 1334 × 2371.6.
                DownloadedBgTexture.rectTransform.sizeDelta = AdvertisementBackground.GetFullScreenImageSize(DownloadedBgTexture.texture.width, DownloadedBgTexture.texture.height, 1334f, 1334f * UnityEngine.Screen.height / UnityEngine.Screen.width);
            }
        }
        else
        {
            // A request failure is logged; an image that fails to decode is dropped silently and
            // the existing texture stays.
            Debug.LogWarning("Could not download ad image");
        }
    }

    private string GetInstrumentBackgroundURL()
    {
        // Piano and bass have their own images; every other instrument uses the generic one.
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Piano:
                return "Premium/Images/PianoAd02.jpg";
            case Instrument.Bass:
                return "Premium/Images/bassPhoto03.jpg";
            default:
                return "Premium/Images/Ad02.jpg";
        }
    }

    public void DoAction()
    {
        // Uses isPaypal from the last response; before it arrives, or after a failed request, the
        // card payment page opens.
        OpenPaymentUpdatePage(isPaypal);
        Analytics.TrackEvent("Payment Incident Pop Up Edit Payment", GetTrackData(), true, false);
    }

    private Dictionary<string, object> GetTrackData()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary["Payment Method"] = (isPaypal ? "PayPal" : "Credit Card");
        // Severity is re-read from the profile on each call, so it reflects the value at tracking
        // time.
        dictionary["Severity"] = (IsMinorIncident() ? "minor" : "severe");
        dictionary["Source"] = source;
        return dictionary;
    }

    public override void OnBackPressed()
    {
        // The callback runs only on back navigation, after the base handling; Hide does not call
        // it.
        base.OnBackPressed();
        if (callback != null)
        {
            callback();
        }
    }
}
