/*
 * Opens a web account page by first asking the server for a token, then launching the browser on
 * the site address with that token in the URL fragment.
 */
using System;
using BestHTTP;
using UnityEngine;

public class ProfilePageLauncher
{
	public class TokenResponse
	{
		public string Token { get; set; }
	}

	public enum ProfilePage
	{
		AccountOverview,
		AccountDetails,
		PurchaseSubscription,
		UpgradeSubscription,
		FreeTrial
	}

	private const string TokenAuthPath = "/account/profile#/tokenauth/";

	private const string UrlKey = "url";

	private const string DataKey = "data";

	public static void Open(ProfilePage page, DictionaryData data = null)
	{
		ApiRequest request = new ApiRequest("/token/new", HTTPMethods.Post, null, true);
		// The page name is lowercased, e.g. AccountDetails becomes accountdetails.
		request.AddParameter("url", page.ToString().ToLower());
		if (data != null)
		{
			request.AddParameter("data", data);
		}
		request.Execute<TokenResponse>(OnTokenReceived);
	}

	private static void OnTokenReceived(ApiResponse<TokenResponse> response)
	{
		// On failure no page opens; the error is logged and shown to the user in a popup.
		if (!response.IsSuccess)
		{
			Debug.LogError("There was an error while getting a new token for profile pages: " + response);
			GenericErrorPopup.Show("Not available, please contact support.", null);
		}
		else
		{
			Application.OpenURL(ApiAddresses.WebSiteAddress + "/account/profile#/tokenauth/" + response.Data.Token);
		}
	}
}
