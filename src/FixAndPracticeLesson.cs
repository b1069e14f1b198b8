/// <summary>
/// A song lesson of the home screen that starts straight into practice of its song
/// (see ChallengeStatusHelper.PlayFixAndPracticeLesson) instead of opening the task page.
/// </summary>
public class FixAndPracticeLesson : SongTask
{
    public FixAndPracticeLesson(Mission parentMission, string type, System.Collections.Generic.Dictionary<string, object> data, Song song)
        : base(parentMission, type, data, song)
    {
    }
}
