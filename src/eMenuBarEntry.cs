/// <summary>
/// The entries of the menu bar's top row (and the profile and settings buttons); None chooses none.
/// </summary>
public enum eMenuBarEntry
{
    None,
    Profile,
    Home,
    Syllabus,
    Songs,
    Challenges,
    Edu,
    Settings,
}
