/// <summary>The screens a daily lesson stage can be on (DailyLessonStage.State).</summary>
public static class PotentialDailyLessonStages
{
    /// <summary>
    /// The stage's intro, its play, the choice of a learning path, and its result (positive when the
    /// stage was concluded).
    /// </summary>
    public enum State
    {
        StageIntro,
        StagePlay,
        PathSelection,
        ResultPositive,
        ResultNegative,
    }
}
