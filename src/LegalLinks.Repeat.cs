/*
 * Button handlers for the legal pages: each one records a debug breadcrumb naming its address and
 * then opens that address outside the app.
 */
using UnityEngine;

/// <summary>
/// Handles the opening of ToS or Privacy Policy website.
/// </summary>
public class LegalLinks : MonoBehaviour
{
    private const string TermsOfServiceLink = @"http://company.example/about/tos/";
    private const string PrivacyPolicyLink = @"http://company.example/about/privacy-policy/";

    public void OnToSLinkClicked()
    {
        DeviceDebugger.AddBreadCrumb("Terms of Service URL", metaData: TermsOfServiceLink);
        DeviceUtils.OpenExternalURL(TermsOfServiceLink);
    }

    public void OnPrivacyPolicyLinkClicked()
    {
        DeviceDebugger.AddBreadCrumb("Privacy Policy URL", metaData: PrivacyPolicyLink);
        DeviceUtils.OpenExternalURL(PrivacyPolicyLink);
    }
}
