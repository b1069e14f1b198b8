/*
 * Button handlers that open the terms-of-service and privacy-policy pages through the platform's
 * URL handler.
 */
using UnityEngine;

public class LegalLinks : MonoBehaviour
{
    private const string TermsOfServiceLink = "http://company.example/about/tos/";
    private const string PrivacyPolicyLink = "http://company.example/about/privacy-policy/";

    public void OnToSLinkClicked()
    {
        Application.OpenURL(TermsOfServiceLink);
    }

    public void OnPrivacyPolicyLinkClicked()
    {
        Application.OpenURL(PrivacyPolicyLink);
    }
}
