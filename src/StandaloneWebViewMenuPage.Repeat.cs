/*
 * A menu page that only exposes its embedded browser and paired enabled and disabled back and
 * forward buttons.
 */
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine.UI;

public class StandaloneWebViewMenuPage : AnimatedMenuPage<StandaloneWebViewMenuPage>
{
    public GameObject BackDisabledButton;
    public Button BackEnabledButton;
    public GameObject ForwardDisabledButton;
    public Button ForwardEnabledButton;
    public Browser Browser;
}
