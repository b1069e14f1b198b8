// Stands in for the Facebook SDK's FacebookDelegate<T> (Facebook.Unity); plain stand-in.
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
