/*
 * Shows a popup about a failed subscription payment and sends the user to update their payment
 * method. Show creates the singleton and Open stores the callback, source and ad flag, requests
 * the subscription record and downloads a background image for the current instrument. The body,
 * action and close texts are filled in only when the subscription response arrives: PayPal or card
 * wording comes from the response, minor or severe from the profile's payment incident. DoAction
 * opens the PayPal account page or the in-app payment page and logs an analytics event tagged with
 * method, severity and source. ShowPaymentUpdatePage goes straight to the payment page without
 * opening the popup.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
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

    /// <summary>
    /// Response body; only payment_method is read, and the value "paypal" selects the PayPal branch
    /// while any other or missing value counts as card.
    /// </summary>
    public class SubscriptionData
    {
        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }
    }

    /// <summary>
    /// Set true only by the response handler, so it reads as card until a successful PayPal
    /// response arrives.
    /// </summary>
    private bool isPaypal;
    /// <summary>
    /// Invoked only from OnBackPressed, not from DoAction.
    /// </summary>
    System.Action callback;
    private bool fromAd;
    private string source;

    public static void Show(string source, System.Action done = null, bool addContinueButton = false, bool showTopCloseButton = true)
    {
        CreateInstance();
        Instance.Open(done, addContinueButton, showTopCloseButton, source);
    }

    /// <summary>
    /// The popup is due whenever the profile carries a non-empty payment incident, whatever its
    /// severity.
    /// </summary>
    public static bool ShouldBeShown()
    {
        return !String.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.PaymentIncident);
    }

    public static void ShowPaymentUpdatePage()
    {
        RestClient subscriptionClient = new RestClient(SubscriptionEndpoint, BestHTTP.HTTPMethods.Get, null, true);
        subscriptionClient.Execute<SubscriptionData>(OnSubscriptionFetchedForPaymentUpdatePage);
    }

    public static void OnSubscriptionFetchedForPaymentUpdatePage(RestResponse<SubscriptionData> restResponse)
    {
        // A failed request falls through to the card page.
        bool isPaypal = restResponse.IsSuccess && restResponse.Data.PaymentMethod == "paypal";
        OpenPaymentUpdatePage(isPaypal);
    }

    static void OpenPaymentUpdatePage(bool isPaypal)
    {
        if (isPaypal)
        {
            Application.OpenURL("http://www.paypal.com/myaccount/settings/");
        }
        else
        {
            WebPages.OpenPage(WebPages.WebPageType.EditPaymentMethod, null);
        }
    }

    public static void Hide()
    {
        // Does nothing if the popup was never created.
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }

    public void Open(System.Action done, bool addContinueButton, bool showTopCloseButton, string source)
    {
        base.Open();
        callback = done;
        fromAd = addContinueButton;
        this.source = source;

        TopCloseButton.SetActive(showTopCloseButton);

        // Texts are cleared before the request so wording from a previous opening does not linger
        // while the response is pending.
        FetchSubscriptionStatus();
        SetupBackground();

        // Header and image depend only on the ad flag and are set at once, while the body text
        // waits for the network.
        Header.text = addContinueButton ? AdTitle : DefaultTitle;

        AdImage.SetActive(addContinueButton);
        DefaultImage.SetActive(!addContinueButton);
    }

    public void FetchSubscriptionStatus()
    {
        Message.text = string.Empty;
        Button.text = string.Empty;
        CloseButton.text = string.Empty;

        RestClient subscriptionClient = new RestClient(SubscriptionEndpoint, BestHTTP.HTTPMethods.Get, null, true);
        subscriptionClient.Execute<SubscriptionData>(FinishedFetchingSubscriptionInfo);
    }

    private bool IsMinorIncident()
    {
        string status = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.PaymentIncident;
        // A null or empty incident counts as minor, so an ad-driven opening without an incident
        // uses minor wording.
        return String.IsNullOrEmpty(status) || status == "minor";
    }

    private void FinishedFetchingSubscriptionInfo(RestResponse<SubscriptionData> restResponse)
    {
        // For example, PayPal, severe and not from an ad give the PayPal severe message, the
        // PayPal action label and the severe close label.
        bool minor = IsMinorIncident();
        if (restResponse.IsSuccess && restResponse.Data.PaymentMethod == "paypal")
        {
            isPaypal = true;

            if (!fromAd)
            {
                Message.text = minor ? PayPalMinorIncidentMessage : PayPalSevereIncidentMessage;
            }
            else
            {
                Message.text = PayPalAdMessage;
            }

            Button.text = PayPalActionMessage;
            CloseButton.text = minor ? PayPalMinorIncidentCloseMessage : SevereIncidentCloseMessage;
        }
        else
        {
            if (!fromAd)
            {
                Message.text = minor ? CreditCardMinorIncidentMessage : CreditCardSevereIncidentMessage;
            }
            else
            {
                Message.text = CreditCardAdMessage;
            }

            Button.text = CreditCardActionMessage;
            CloseButton.text = minor ? CreditCardMinorIncidentCloseMessage : SevereIncidentCloseMessage;
        }

        // From an ad, this close label replaces whatever the method and severity chose.
        if (fromAd)
        {
            CloseButton.text = AdCloseMessage;
        }

        // Logged after the texts are set, so the event records the final payment method; a failed
        // response logs it as credit card.
        Analytics.LogEvent("Payment Incident PopUp", GetTrackData());
    }

    private void SetupBackground()
    {
        string url = GetInstrumentBackgroundURL();
        // The relative image path is resolved against the CDN base address.
        RestClient downloadClient = new RestClient(url, BestHTTP.HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl + "/", false);
        downloadClient.Execute(new Action<RestResponse>(SetupDownloadedBackground));
    }

    private void SetupDownloadedBackground(RestResponse restResponse)
    {
        if (restResponse.IsSuccess)
        {
            // A zero-sized texture is the target that LoadImage resizes to the decoded image; if
            // decoding fails, the RawImage keeps its previous texture.
            Texture2D bgTexture = new Texture2D(0, 0);
            bool result = bgTexture.LoadImage(restResponse.RawResponse);
            if (result)
            {
                DownloadedBgTexture.texture = bgTexture;
                // The reference area is 1334 wide with a height matching the screen's aspect; for
                // example, a 1920 by 1080 screen gives 1334 * 1080 / 1920 = 750.375.
                DownloadedBgTexture.rectTransform.sizeDelta = AdvertisementBackground.GetFullScreenImageSize(DownloadedBgTexture.texture.width, DownloadedBgTexture.texture.height, 1334f, 1334f * Screen.height / Screen.width);
            }
        }
        else
        {
            Debug.LogWarning("Could not download ad image");
        }
    }

    private string GetInstrumentBackgroundURL()
    {
        // Keyboard and bass have their own images; every other instrument gets the default one.
        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.KEYBOARD:
                return "Premium/Images/PianoAd02.jpg";
            case Instrument.BASS:
                return "Premium/Images/bassPhoto03.jpg";
            default:
                return "Premium/Images/Ad02.jpg";
        }
    }

    public void DoAction()
    {
        // Uses the method from the last response, so a press before the response arrives opens the
        // card page.
        OpenPaymentUpdatePage(isPaypal);
        Analytics.LogEvent("Payment Incident Pop Up Edit Payment", GetTrackData(), true, false);
    }

    private Dictionary<string, object> GetTrackData()
    {
        return new Dictionary<string, object>()
        {
            { "Payment Method", isPaypal ? "PayPal" : "Credit Card" },
            { "Severity", IsMinorIncident() ? "minor" : "severe" },
            { "Source", source }
        };
    }

    public override void OnBackPressed()
    {
        // The callback runs after the base back handling, only when one was passed to Show.
        base.OnBackPressed();
        if (callback != null)
        {
            callback();
        }
    }

}
