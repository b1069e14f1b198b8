using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Help page with version, support, forum and social links. Each public action records an event
/// through AnalyticsTracker before it opens its link or page.
/// </summary>
public class SupportMenuPage : TopMenuPage<SupportMenuPage> {
    public Text versionLabel;

    private const string SupportPageLink = "http://support.privaren.example";
    private const string PrivarenForumLink = "https://app.privaren.example/phpbb3/index.php";
    private const string FacebookPageLink = "https://facebook.com/privaren";
    private const string TwitterPageLink = "https://twitter.com/privaren";

    private void Start() {
        // The version label is set once in Start, so later Open calls do not refresh it.
        versionLabel.text = EnvironmentInfo.GetEnvironmentInfoString();
        AnalyticsTracker.LogPageView("Support Menu Page");
    }

    protected override void Open() {
        base.Open();
        bRVOJXA.UpdateNewsStatus("Support");
    }

    public void ShowSupportPage() {
        AnalyticsTracker.Log("Support URL", null, SupportPageLink);
        // Only the support link goes through ApplicationManager.OpenURLInBrowser. The other links call
        // Application.OpenURL directly.
        ApplicationManager.OpenURLInBrowser(SupportPageLink);
    }

    public void OpenPrivarenForum() {
        AnalyticsTracker.Log("Forum URL", null, PrivarenForumLink);
        UnityEngine.Application.OpenURL(PrivarenForumLink);
    }

    public void OpenPrivarenFacebook() {
        AnalyticsTracker.Log("Facebook URL", null, FacebookPageLink);
        UnityEngine.Application.OpenURL(FacebookPageLink);
    }

    public void OpenPrivarenTwitter() {
        AnalyticsTracker.Log("Twitter URL", null, TwitterPageLink);
        UnityEngine.Application.OpenURL(TwitterPageLink);
    }

    public void ShowNewFeatures() {
        AnalyticsTracker.LogPageView("News Menu Manually");
        NewsMenuPage.Show(false);
    }

    public void ShowLicenses() {
        AnalyticsTracker.LogPageView("Licenses");
        SimpleMenuPage<LicenseMenuPage>.Show();
    }
}
