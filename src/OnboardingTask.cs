using System.Collections.Generic;

/// <summary>
/// The onboarding ("welcome") task of the start-up mission: done once the player finished onboarding on
/// the instrument (the syllabus sets its completion from the profile).
/// </summary>
public class OnboardingTask : Task
{
    public OnboardingTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
    }
}
