// Stands in for the Facebook SDK's InitDelegate (Facebook.Unity); plain stand-in.
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}
