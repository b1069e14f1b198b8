/*
 * Status of one stage read from JSON; length and runtime arrive as seconds, e.g. 90.5 becomes
 * 1:30.5, and the learning path is optional.
 */
using System;
using Newtonsoft.Json;

public class DailyLessonStageStatusResponse
{
    [JsonConstructor]
    public DailyLessonStageStatusResponse(float length, float runtime, LearnPathType? path)
    {
        Length = TimeSpan.FromSeconds(length);
        Runtime = TimeSpan.FromSeconds(runtime);
        Path = path;
    }

    public TimeSpan Length { get; private set; }

    public TimeSpan Runtime { get; private set; }

    public LearnPathType? Path { get; private set; }
}
