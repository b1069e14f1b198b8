/// <summary>
/// The destinations a deep link can route to; each has a path pattern and an opener in
/// DeepLinkManager.
/// </summary>
public enum DeepLinkDestination
{
    Instrument,
    Song,
    Collection,
    Challenge,
    Syllabus,
    Mission,
    Task,
    Profile,
    Following,
    Followers,
    Invites,
    Enrol,
    Settings,
    DailyGoal,
    DailyLesson,
    Classroom,
    Student,
    Teacher,
    Assignment,
    SongCreator
}
