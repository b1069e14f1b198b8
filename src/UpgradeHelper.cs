/*
 * Posts a request to a mobile-upgrade endpoint, tagged with the running platform, and shows a
 * popup with the outcome. SendUpgradeEmail starts the request and SendEmailCb handles the
 * response. Success shows a confirmation popup; failure logs a warning and shows an error popup.
 */
using System;
using BestHTTP;
using UnityEngine;

public static class UpgradeHelper
{
    private static Action<ApiResponse> bos;

    public static void SendUpgradeEmail()
    {
        var request = new ApiRequest("/payment/upgrade/mobile", HTTPMethods.Post, null, true);
        request.AddParameter("platform", GetPlatformName());
        request.Execute(SendEmailCb);
    }

    private static string GetPlatformName()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
                return "standalone";
            // Every other platform, including Android and the editors, sends "n/a".
            default: return "n/a";
        }
    }

    private static void SendEmailCb(ApiResponse response)
    {
        if (response.IsSuccess)
        {
            GenericChoicePopup.Show("Upgrade instructions sent to your email!",
                "Please check your inbox for instructions on how to upgrade!\nThanks for your interest in upgrading Privaren.",
                new[] { "OK" }, null, false);
        }
        else
        {
            // The response is logged before the generic error popup, which carries no detail.
            Debug.LogWarning("Sending upgrade email failed: " + response);
            GenericErrorPopup.Show("Failed to upgrade plan", null);
        }
    }
}
