using System;

/// <summary>Tells listeners when the player completes every task of a syllabus mission.</summary>
public static class MissionEvents
{
    public static event Action<Mission> OnMissionCompleted;

    public static void MissionCompleted(Mission mission)
    {
        if (OnMissionCompleted != null)
        {
            OnMissionCompleted(mission);
        }
    }
}
