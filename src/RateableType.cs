/// <summary>The kinds of things the player can rate; each has its own name in the rating API (RateableTypeExtensions).</summary>
public enum RateableType
{
    Song,
    Task,
    Mission,
    DailyLesson,
}
