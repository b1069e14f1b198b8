// Stands in for ZenFulcrum's INewWindowHandler (ZenFulcrum.EmbeddedBrowser); plain stand-in: makes the
// browser that shows a page's new window.
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface INewWindowHandler
    {
        Browser CreateBrowser(Browser parent);
    }
}
