/// <summary>
/// The syllabus the player is on (the one SyllabusManager loaded for the current instrument) and
/// the loading of a profile's progress into it.
/// </summary>
public static class Syllabi
{
    public static Syllabus CurrentSyllabus
    {
        get { return SyllabusManager.Instance != null ? SyllabusManager.Instance.Syllabus : null; }
    }

    /// <summary>Reads the profile's task progress into the current syllabus; without a syllabus there is nothing to read into.</summary>
    public static void LoadForProfile(Profile profile)
    {
        if (CurrentSyllabus != null)
        {
            CurrentSyllabus.LoadProgress(profile);
        }
    }
}
