// Stands in for the Facebook SDK's IGraphResult (Facebook.Unity); plain stand-in.
namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
    }
}
