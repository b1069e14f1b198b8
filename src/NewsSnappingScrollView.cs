/// <summary>
/// Non-generic subclass that closes the generic types, so Unity can attach it as a component.
/// </summary>
public class NewsSnappingScrollView : SnappingScrollView<News, NewsItemView> {}
