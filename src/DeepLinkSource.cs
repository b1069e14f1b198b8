/// <summary>
/// Where a deep link came from: nowhere in particular, a hyperlink opened from outside the app,
/// or a row of the in-app notification list.
/// </summary>
public enum DeepLinkSource
{
    None,
    Hyperlink,
    InternalNotification
}
