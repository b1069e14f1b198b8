/// <summary>Where the bar editing of the tab editor gets its measures from; TabEditorCanvas is it.</summary>
public interface IEditMeasureSource
{
}
