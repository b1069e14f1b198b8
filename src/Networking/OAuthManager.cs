using System;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Cookies;
using Facebook.Unity;
using UnityEngine;

namespace Networking
{
    /// <summary>
    /// The game's sign-in client: signs in with a provider (Facebook, or this device) or with an
    /// e-mail and password, keeps the access token the game's server hands out, and signs API
    /// requests with it. Nobody is signed in until a login succeeds.
    /// </summary>
    public static class OAuthManager
    {
        public enum AccessProvider
        {
            Facebook,
            Device,
        }

        /// <summary>
        /// One sign-in provider: gets the provider's own token on this device and names the
        /// server's routes for it.
        /// </summary>
        public class ProviderLink
        {
            public ProviderLink(string name, string routePrefix, string tokenName)
            {
                Name = name;
                LoginRoute = routePrefix + "/login";
                LinkRoute = routePrefix + "/link";
                UnlinkRoute = routePrefix + "/unlink";
                TokenName = tokenName;
            }

            public string Name { get; private set; }
            public string LoginRoute { get; private set; }
            public string LinkRoute { get; private set; }
            public string UnlinkRoute { get; private set; }
            public string TokenName { get; private set; }

            private bool cancelled;

            /// <summary>Gets the provider token; calls back with null when the provider refuses or the player cancels.</summary>
            public void GetToken(Action<string> onToken)
            {
                cancelled = false;
                if (Name == "Device")
                {
                    onToken(SystemInfo.deviceUniqueIdentifier);
                    return;
                }

                FB.Init(() => FB.LogInWithReadPermissions(new List<string> { "public_profile", "email" }, result =>
                {
                    if (cancelled)
                    {
                        return;
                    }
                    bool signedIn = result != null && !result.Cancelled && string.IsNullOrEmpty(result.Error) && result.AccessToken != null;
                    onToken(signedIn ? result.AccessToken.TokenString : null);
                }));
            }

            public void CancelLogin()
            {
                cancelled = true;
            }
        }

        private const string TokenKey = "oauth_access_token";

        private static readonly ProviderLink FacebookLink = new ProviderLink("Facebook", "/facebook", "fb_token");
        private static readonly ProviderLink DeviceLink = new ProviderLink("Device", "/device", "device_token");

        private static ApiRequest pending;
        private static ProviderLink pendingLink;

        public static ProviderLink GetLink(AccessProvider provider)
        {
            return provider == AccessProvider.Facebook ? FacebookLink : DeviceLink;
        }

        public static string GetName(AccessProvider provider)
        {
            return GetLink(provider).Name;
        }

        /// <summary>Adds the access token of the signed-in player to a request to the game's server.</summary>
        public static void SignRequest(ApiRequest request)
        {
            string token = PlayerPrefs.GetString(TokenKey, string.Empty);
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", "Bearer " + token);
            }
        }

        /// <summary>Signs in again with the token or session cookie kept from the last session; fails with status 0 when there is neither.</summary>
        public static void TrySilentLogin(Action<bool, int> onFinish)
        {
            if (string.IsNullOrEmpty(PlayerPrefs.GetString(TokenKey, string.Empty)) && CookieJar.Get(new Uri(ApiAddresses.ApiAddress)).Count == 0)
            {
                onFinish(false, 0);
                return;
            }

            Send(new ApiRequest("/authenticated", HTTPMethods.Post, null, true), response =>
            {
                bool authenticated = response.IsSuccess && response.DataAsDictionary() != null
                    && response.DataAsDictionary().Get<bool>("authenticated", true, false);
                onFinish(authenticated, response.Status);
            });
        }

        /// <summary>Signs in with a provider; a provider account the server does not know yet is signed up.</summary>
        public static void Login(AccessProvider provider, Action<bool, int> onFinish)
        {
            WithProviderToken(provider, onFinish, (link, token) =>
            {
                var request = new ApiRequest(link.LoginRoute, HTTPMethods.Post, null, true);
                request.AddParameter("access_token", token);
                Send(request, response =>
                {
                    if (response.Status == 404)
                    {
                        var signup = new ApiRequest("/signup", HTTPMethods.Post, null, true);
                        signup.AddParameter(link.TokenName, token);
                        Send(signup, signupResponse => FinishLogin(signupResponse, onFinish));
                        return;
                    }
                    FinishLogin(response, onFinish);
                });
            });
        }

        public static void Link(AccessProvider provider, Action<bool, int> onFinish)
        {
            WithProviderToken(provider, onFinish, (link, token) =>
            {
                var request = new ApiRequest(link.LinkRoute, HTTPMethods.Post, null, true);
                request.AddParameter("access_token", token);
                Send(request, response => onFinish(response.IsSuccess, response.Status));
            });
        }

        /// <summary>Asks the provider for its token (the pending link until then); no token fails with status 0.</summary>
        private static void WithProviderToken(AccessProvider provider, Action<bool, int> onFinish, Action<ProviderLink, string> withToken)
        {
            ProviderLink link = GetLink(provider);
            pendingLink = link;
            link.GetToken(token =>
            {
                if (token == null)
                {
                    onFinish(false, 0);
                    return;
                }
                withToken(link, token);
            });
        }

        public static void UnLink(AccessProvider provider, Action<bool, int> onFinish)
        {
            Send(new ApiRequest(GetLink(provider).UnlinkRoute, HTTPMethods.Post, null, true),
                response => onFinish(response.IsSuccess, response.Status));
        }

        /// <summary>An admin signs in as another player (by e-mail or user name); the server refuses anyone else.</summary>
        public static void AdminLoginAsUser(string email, Action<ApiResponse> onFinish)
        {
            var request = new ApiRequest("/login/admin/as_user", HTTPMethods.Post, null, true);
            request.AddParameter("usernameOrEmail", email);
            Send(request, response =>
            {
                KeepToken(response);
                onFinish(response);
            });
        }

        public static void Signup(string email, string username, string password, Action<ApiResponse> onFinish)
        {
            var request = new ApiRequest("/signup", HTTPMethods.Post, null, true);
            request.AddParameter("email", email);
            request.AddParameter("username", username);
            request.AddParameter("password", password);
            Send(request, onFinish);
        }

        public static void CancelLogin()
        {
            if (pendingLink != null)
            {
                pendingLink.CancelLogin();
                pendingLink = null;
            }
            if (pending != null)
            {
                pending.Abort();
                pending = null;
            }
        }

        public static void Logout()
        {
            Logout(null);
        }

        /// <summary>Ends the session on the server and forgets the token and cookies here, whatever the server answers.</summary>
        public static void Logout(Action<bool> onFinish)
        {
            var request = new ApiRequest("/logout", HTTPMethods.Post, null, true);
            SignRequest(request);
            PlayerPrefs.DeleteKey(TokenKey);
            ApiRequest.ClearCookies();
            if (AccessToken.CurrentAccessToken != null)
            {
                FB.LogOut();
            }
            request.Execute(response =>
            {
                if (onFinish != null)
                {
                    onFinish(response.IsSuccess);
                }
            });
        }

        private static void FinishLogin(ApiResponse response, Action<bool, int> onFinish)
        {
            pendingLink = null;
            KeepToken(response);
            onFinish(response.IsSuccess, response.Status);
        }

        private static void KeepToken(ApiResponse response)
        {
            if (!response.IsSuccess)
            {
                return;
            }
            Dictionary<string, object> data = response.DataAsDictionary();
            string token = data == null ? null : data.Get<string>("access_token", true, null);
            if (!string.IsNullOrEmpty(token))
            {
                PlayerPrefs.SetString(TokenKey, token);
                PlayerPrefs.Save();
            }
        }

        private static void Send(ApiRequest request, Action<ApiResponse> onFinish)
        {
            SignRequest(request);
            pending = request;
            request.Execute(response =>
            {
                if (pending == request)
                {
                    pending = null;
                }
                if (!response.IsAborted)
                {
                    onFinish(response);
                }
            });
        }
    }
}
