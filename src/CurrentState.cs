/*
 * Keeps the current syllabus, mission, task and song as shared static state. SetSyllabus stores a
 * syllabus and then loads profile progress into it. Task assignments are announced through
 * OnTaskChanged, including the null task set by ClearMission and ClearAll.
 */
using System;

public static class CurrentState
{
    public static Syllabus CurrentSyllabus { get; private set; }
    public static Mission CurrentMission { get; set; }

    public static Task CurrentTask
    {
        get => currentTask;
        // Fires on every assignment, even when the same task is set again; copying the handler to
        // a local before the null check means the check and the call use the same delegate.
        set
        {
            currentTask = value;
            Action<Task> handler = OnTaskChanged;
            if (handler != null)
            {
                handler(value);
            }
        }
    }

    public static Song CurrentSong { get; set; }
    private static Task currentTask;

    public static event Action<Task> OnTaskChanged;

    public static void SetSyllabus(Syllabus syllabus, Profile progress)
    {
        CurrentState.CurrentSyllabus = syllabus;
        CurrentState.ApplyProgress(progress);
    }

    public static void ApplyProgress(Profile progress)
    {
        var syllabus = CurrentState.CurrentSyllabus;
        // Does nothing when no syllabus is set, for example after ClearAll.
        if (syllabus == null)
        {
            return;
        }

        if (progress == null)
        {
            return;
        }

        syllabus.LoadProgress(progress);
    }

    public static void ClearMission()
    {
        CurrentState.CurrentMission = null;
        CurrentState.CurrentTask = null;
    }

    public static void ClearAll()
    {
        CurrentState.CurrentSyllabus = null;
        CurrentState.CurrentMission = null;
        CurrentState.CurrentTask = null;
        CurrentState.CurrentSong = null;
    }
}
