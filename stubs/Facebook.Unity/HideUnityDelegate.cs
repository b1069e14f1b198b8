// Stands in for the Facebook SDK's HideUnityDelegate (Facebook.Unity); plain stand-in.
namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
