/// <summary>
/// An item a content list row can show: a song or a lesson task. Rows check the concrete type.
/// </summary>
public interface IContentData
{
    string Title { get; }
}
