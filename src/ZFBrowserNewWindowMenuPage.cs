/*
 * Menu page exposing the embedded Browser that new-window requests are routed into.
 */
using ZenFulcrum.EmbeddedBrowser;

public class ZFBrowserNewWindowMenuPage : SimpleMenuPage<ZFBrowserNewWindowMenuPage>
{
    public Browser browser;
}
