using System;

/// <summary>
/// The mission and task of the syllabus the player is on (set when a mission page opens and when a task is
/// opened or scrolled to; setting a task also makes its mission current, setting a mission forgets a task that is
/// not one of its own); OnTaskChanged tells the
/// listeners (notation, level display) when another task is set.
/// </summary>
public static class MissionManager
{
    private static Task currentTask;
    private static Mission currentMission;

    public static event Action<Task> OnTaskChanged;

    public static Task CurrentTask
    {
        get { return currentTask; }
        set
        {
            if (currentTask == value)
            {
                return;
            }
            currentTask = value;
            if (value != null && value.ParentMission != null)
            {
                currentMission = value.ParentMission;
            }
            if (OnTaskChanged != null)
            {
                OnTaskChanged(value);
            }
        }
    }

    /// <summary>The mission the player is on: the last one opened, or before any, the one the player's progress has
    /// reached in the loaded syllabus (MissionProgress.GetCurrentMission, which a "current" mission link and the course
    /// map's highlight take; while the manager loads another, e.g. after the developer menu's instrument switch, which
    /// reloads no scene, the one it still holds, whose course map shows); null while no syllabus with missions is held.</summary>
    public static Mission CurrentMission
    {
        get
        {
            if (currentMission == null && Syllabi.CurrentSyllabus != null && Syllabi.CurrentSyllabus.Missions.Count > 0)
            {
                return MissionProgress.GetCurrentMission();
            }
            return currentMission;
        }
        set
        {
            currentMission = value;
            // A task of another mission (a task page opened outside any) is not the task the player is on in this one.
            if (value != null && currentTask != null && currentTask.ParentMission != value)
            {
                CurrentTask = null;
            }
        }
    }

    /// <summary>Forgets the current task (when the page that set it closes); the mission stays the last one the
    /// player was on, which the course map highlights when it shows again.</summary>
    public static void Clear()
    {
        CurrentTask = null;
    }
}
