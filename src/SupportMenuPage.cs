/*
 * Support menu page. On start it shows the environment info string and logs a page view, and on
 * open it updates the news status for support. Each button handler logs an analytics entry and
 * then opens a fixed web page, the news page, or the licenses page.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupportMenuPage : TopMenuPage<SupportMenuPage> {
    private const string SupportPageLink = "http://support.app.example";
    private const string PrivarenForumLink = "https://app.example/phpbb3/index.php";
    private const string FacebookPageLink = "https://facebook.com/exampleapp";
    private const string TwitterPageLink = "https://twitter.com/exampleapp";

    public Text versionLabel;

    void Start() {
        versionLabel.text = EnvironmentInfo.GetEnvironmentInfoString();
        Analytics.LogPageView("Support Menu Page");
    }

    protected override void Open() {
        base.Open();
        NewsManager.UpdateNewsStatus("Support");
    }

    public void ShowSupportPage() {
        // Every link is logged with Analytics.Log before Application.OpenURL hands it to the
        // platform.
        Analytics.Log("Support URL", null, SupportPageLink);
        Application.OpenURL(SupportPageLink);
    }

    public void OpenPrivarenForum() {
        Analytics.Log("Forum URL", null, PrivarenForumLink);
        Application.OpenURL(PrivarenForumLink);
    }

    public void OpenPrivarenFacebook() {
        Analytics.Log("Facebook URL", null, FacebookPageLink);
        Application.OpenURL(FacebookPageLink);
    }

    public void OpenPrivarenTwitter() {
        Analytics.Log("Twitter URL", null, TwitterPageLink);
        Application.OpenURL(TwitterPageLink);
    }

    public void ShowNewFeatures() {
        Analytics.LogPageView("News Menu Manually");
        // Opening news from here logs a separate page view, distinguishing a manual visit.
        NewsMenuPage.Show(false);
    }

    public void ShowLicenses() {
        Analytics.LogPageView("Licenses");
        SimpleMenuPage<LicenseMenuPage>.Show();
    }
}
