/// <summary>
/// A row with no visible content. It keeps only the base mission binding.
/// </summary>
public class PlaceholderMissionView : MissionViewBase {
    protected override void Populate(bool animate) { }
}
