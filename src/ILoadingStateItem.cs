/// <summary>
/// A piece of content that loads in the background and tells its listeners when its loading state
/// changes, passing itself.
/// </summary>
public interface ILoadingStateItem
{
    bool IsLoading { get; }
}
