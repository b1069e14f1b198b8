/*
 * Handles new-window requests by showing a menu page and returning that page's embedded Browser.
 */
using ZenFulcrum.EmbeddedBrowser;

public class BrowserNewWindowHandler : INewWindowHandler
{
    public BrowserNewWindowHandler()
    {
    }
    
    public Browser CreateBrowser(Browser parent)
    {
        ZFBrowserNewWindowMenuPage.Show();
        return ZFBrowserNewWindowMenuPage.Instance.browser;
    }
}
