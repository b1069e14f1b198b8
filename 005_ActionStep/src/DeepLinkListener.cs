using UnityEngine;

/// <summary>
/// The deep link receiver (handler).
/// </summary>
public class DeepLinkListener : MonoBehaviour
{
    public void OnDeepLink(string deepLink)
    {
        // Every link arriving here is tagged with the Hyperlink origin.
        DeepLinkRouter.OpenLink(deepLink, FKRBeUf.Hyperlink);
    }

    private void Start()
    {
    }
}
