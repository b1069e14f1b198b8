/*
 * Opens a profile web page in the system browser: Open asks the API for a new token, sending the
 * page type and any extra data, and OnFetchToken builds a URL on the website's tokenauth route
 * from the returned token.
 */
using UnityEngine;

public class AccountWebPage
{
    const string ProfilePath = "/account/profile#/tokenauth/";

    public enum PageType
    {
        AccountOverview,
        AccountDetails,
        PurchaseSubscription,
        UpgradeSubscription,
        FreeTrial,
        UploadAvatar,
        AndroidPaypal,
        EditPaymentMethod
    }

    public class TokenData
    {
        public string Token { get; set; }
    }

    const string PageTypeData = "url";
    const string ExtraData = "data";

    public static void Open(PageType pageType, System.Collections.Generic.Dictionary<string, object> extraData = null)
    {
        var request = new ApiRequest("/token/new", BestHTTP.HTTPMethods.Post, null, true);
        // The page type is sent as its lowercased enum name, for example PageType.UploadAvatar
        // becomes "uploadavatar".
        request.AddParameter(PageTypeData, pageType.ToString().ToLower());
        if (extraData != null)
            request.AddParameter(ExtraData, extraData);
        request.Execute<TokenData>(OnFetchToken);
    }

    private static void OnFetchToken(ApiResponse<TokenData> result)
    {
        // On failure nothing is opened; the error is logged and a generic popup is shown instead.
        if (result.IsSuccess == false)
        {
            Debug.LogError("There was an error while getting a new token for profile pages: " + result);
            GenericErrorPopup.Show("Not available, please contact support.", null);
            return;
        }

        Application.OpenURL(ApiAddresses.WebSiteAddress + ProfilePath + result.Data.Token);
    }
}
