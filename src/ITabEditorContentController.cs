/// <summary>What holds the tab editor's content (the tab and its events); TabEditorCanvas is it.</summary>
public interface ITabEditorContentController
{
}
