/// <summary>
/// The icon shown next to an entry of a contextual (long-press) menu.
/// </summary>
public enum ContextualActionIcon
{
    None,
    HeartPlus,
    HeartMinus,
    Star,
    Copy,
    TrashBin,
    EditPencil,
    ReportFlag,
    Collection,
    Assignment,
    ChordChart,
    Profile
}
