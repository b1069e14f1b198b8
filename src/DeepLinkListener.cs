using UnityEngine;
using Zenject;

/// <summary>
/// The deep link receiver (handler).
/// </summary>
public class DeepLinkListener : MonoBehaviour
{
    public void OnDeepLink(string deepLink)
    {
        // Every link arriving here is tagged with the Hyperlink origin.
        DeepLinkRouter.OpenLink(deepLink, DeepLinkSource.Hyperlink);
    }

    /// <summary>
    /// The router makes the paths with the scene's container, which supplies their services.
    /// </summary>
    [Inject]
    public void Initialize(DiContainer container)
    {
        DeepLinkRouter.Container = container;
    }

    private void Start()
    {
    }
}
