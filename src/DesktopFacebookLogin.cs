/*
 * Signs a desktop player in with Facebook through the browser. Login asks the server for a
 * one-time login token, opens the website's login page with it, then polls the server every two
 * seconds until the flow is valid, cancelled, needs a logout or times out. OnPollingResponse only
 * writes the shared status, token and user info, and the polling coroutine reads that status after
 * each wait to pick which stored callback to fire. CancelLogin also just changes the status, while
 * Init and Logout finish at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using Newtonsoft.Json;

public class DesktopFacebookLogin : SocialLoginSystem
{
    #region Types

    /// <summary>
    /// Written by OnPollingResponse and CancelLogin and read by PollLoginToken;
    /// PollingForAuthentication is the only state that keeps the polling loop going.
    /// </summary>
    private enum AuthenticationPollingStatus
    {
        NotPolling,
        PollingForAuthentication,
        AuthenticationOk,
        AuthenticationOkSignupNeeded,
        PollingCancelled,
        LogoutNeeded
    }

    public class FacebookInit
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// Body of the check reply; the snake_case fields map through JsonProperty, and Valid relies on
    /// Json.NET's case-insensitive name matching.
    /// </summary>
    public class PollingStatus
    {
        public bool Valid { get; set; }

        [JsonProperty("signup_needed")]
        public bool SignupNeeded { get; set; }

        [JsonProperty("logout_needed")]
        public bool LogoutNeeded { get; set; }

        [JsonProperty("facebook_token")]
        public string FacebookToken { get; set; }

        [JsonProperty("facebook_email")]
        public string FacebookEmail { get; set; }

        [JsonProperty("facebook_name")]
        public string FacebookName { get; set; }
    }

    #endregion

    #region Members

    /// <summary>
    /// Stored by Login and fired later from the coroutine, so a second Login before the first
    /// finishes replaces the callbacks the first poll will call.
    /// </summary>
    private Action succeededCallback;
    private Action cancelledCallback;
    private Action<string> failedCallback;

    private AuthenticationPollingStatus authenticationPollingStatus;
    private Dictionary<string, object> userInfo = new Dictionary<string, object>();
    private string facebookToken = string.Empty;

    #endregion

    #region Properties

    public override bool IsInitialized { get; protected set; }
    public override bool IsSignedIn { get; protected set; }

    #endregion

    #region Methods

    public override void Login(Action _succeededCallback, Action<string> _failedCallback, Action _cancelledCallback)
    {
        succeededCallback = _succeededCallback;
        failedCallback = _failedCallback;
        cancelledCallback = _cancelledCallback;

        // The init request is asynchronous, so Login returns before any callback runs.
        var request = new ProducerRequest("/facebook/standalone/login/init", HTTPMethods.Post);
        request.Execute<FacebookInit>(OnFacebookLoginInitCompleted);
    }

    private void OnFacebookLoginInitCompleted(ProducerResponse<FacebookInit> response)
    {
        if (!response.IsSuccess)
        {
            if (failedCallback != null)
                failedCallback(null);
            return;
        }

        var loginToken = response.Data.Token;

        if (string.IsNullOrEmpty(loginToken))
        {
            if (failedCallback != null)
                failedCallback(null);
            return;
        }

        Application.OpenURL(MBRegistry.WebSiteAddress + "/facebooklogin?t=" + loginToken);
        // The coroutine is hosted by the ScriptRunner singleton and runs only while that object is
        // active.
        SingletonBehaviour<ScriptRunner>.Instance.StartCoroutine(PollLoginToken(loginToken));
    }

    IEnumerator PollLoginToken(string loginToken)
    {
        // Poll facebook token for 15 minutes
        authenticationPollingStatus = AuthenticationPollingStatus.PollingForAuthentication;
        // Seconds left before giving up: 900 is fifteen minutes, reduced by 2 per loop, so at most
        // 450 check requests are sent.
        int timeToLeaveAuthenticationAttempt = 900;

        while (authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
        {
            var request = new ProducerRequest("/facebook/standalone/login/check", HTTPMethods.Post);
            request.SetParam("login_token", loginToken);
            // The reply is not awaited; it may land during this or a later wait and only changes
            // the status that the checks below read.
            request.Execute<PollingStatus>(OnPollingResponse);


            // Wait 2 seconds before next polling
            yield return new WaitForSeconds(2.0f);
            // After each wait the checks run in a fixed order: cancel, then timeout, then logout;
            // a reply that set either Ok state instead ends the loop as a success.
            timeToLeaveAuthenticationAttempt -= 2;

            // Give up, if player presses cancel button on waiting panel
            if (authenticationPollingStatus == AuthenticationPollingStatus.PollingCancelled)
            {
                if (cancelledCallback != null)
                    cancelledCallback();
                yield break;
            }

            // Give up, if the time is up
            if (timeToLeaveAuthenticationAttempt <= 0 && authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
            {
                // The timeout applies only while still polling, so a reply that set an Ok state
                // during the last wait still ends in success.
                if (failedCallback != null)
                    failedCallback(null);
                yield break;
            }

            if (authenticationPollingStatus == AuthenticationPollingStatus.LogoutNeeded)
            {
                if (failedCallback != null)
                    failedCallback("A user session is set already");
                yield break;
            }
        }

        // Authentication successful    
        authenticationPollingStatus = AuthenticationPollingStatus.NotPolling;
        // Reached for both AuthenticationOk and AuthenticationOkSignupNeeded; the signup flag is
        // not passed on to the callback.
        IsSignedIn = true;

        if (succeededCallback != null)
            succeededCallback();
    }

    private void OnPollingResponse(ProducerResponse<PollingStatus> response)
    {
        // A failed request, or a reply that is neither valid nor needs a logout, leaves the status
        // unchanged, so polling goes on.
        if (response.IsSuccess)
        {
            if (response.Data.Valid)
            {
                facebookToken = response.Data.FacebookToken;

                userInfo["email"] = response.Data.FacebookEmail;
                userInfo["name"] = response.Data.FacebookName;

                if (response.Data.SignupNeeded)
                {
                    authenticationPollingStatus = AuthenticationPollingStatus.AuthenticationOkSignupNeeded;
                }
                else
                {
                    authenticationPollingStatus = AuthenticationPollingStatus.AuthenticationOk;
                }
            }
            else if (response.Data.LogoutNeeded)
            {
                authenticationPollingStatus = AuthenticationPollingStatus.LogoutNeeded;
            }
        }
    }

    public override string GetEmail()
    {
        if (userInfo.ContainsKey("email"))
            return (string)userInfo["email"];
        return null;
    }

    public override string GetUsername()
    {
        if (userInfo.ContainsKey("name"))
            return (string)userInfo["name"];
        return null;
    }

    public override string GetId()
    {
        if (userInfo.ContainsKey("id"))
            return (string)userInfo["id"];
        return null;
    }

    public override string GetToken()
    {
        return facebookToken;
    }

    public override void CancelLogin()
    {
        // Only an active poll can be cancelled; the coroutine sees the change after its current
        // two-second wait and then calls cancelledCallback.
        if (authenticationPollingStatus == AuthenticationPollingStatus.PollingForAuthentication)
            authenticationPollingStatus = AuthenticationPollingStatus.PollingCancelled;
    }

    public override void LogPurchase(float _revenue, string _currency = "USD", Dictionary<string, object> parameters = null)
    {
    }

    public override void AchievedLevel()
    {
    }

    public override void CompletedRegistration(string _registrationMethod)
    {
    }

    public override void InitiatedCheckout(string _productId)
    {
    }

    /// <summary>
    /// Needs no setup, so it marks itself initialized and reports success at once; _failedCallback
    /// is never called.
    /// </summary>
    public override void Init(Action _succeededCallback, Action<string> _failedCallback)
    {
        IsInitialized = true;
        if (_succeededCallback != null)
            _succeededCallback();
    }

    public override void Logout(Action _succeededCallback, Action<string> _failedCallback)
    {
        // Only clears the signed-in flag; the stored token and user info are kept and still
        // returned by the getters.
        IsSignedIn = false;
        if (_succeededCallback != null)
            _succeededCallback();
    }

    /// <summary>
    /// For facebook fre trial logging, not used
    /// </summary>
    public override void LogFreeTrial(bool isTrial)
    {
    }

    #endregion
}
