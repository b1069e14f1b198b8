/*
 * Looks up tasks of the current syllabus's startup mission, which only ukulele syllabi yield.
 * Every lookup returns null when there is no such syllabus or mission, and the typed helpers pass
 * that null through.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TaskHelpers
{
    public static List<Task> GetTasksFromCurrentStartupMission()
    {
        Syllabus curSyllabus = GlobalGameState.CurrentSyllabus;

        if (curSyllabus == null || curSyllabus.Instrument != Instrument.Ukulele)
        {
            return null;
        }

        Mission startupMission = curSyllabus.StartUpMission;
        if(startupMission == null)
        {
            return null;
        }

        return startupMission.Tasks;
    }

    public static T GetFirstMatchingTaskType<T>(List<Task> tasks) where T : Task
    {
        // Returns the first task of type T, or null when the list is null or holds none.
        return tasks?.Find(t => t is T) as T;
    }

    public static SingSongTask GetSingSongTaskFromStartupMission()
    {
        List<Task> curSyllabusTasks = GetTasksFromCurrentStartupMission();
        return GetFirstMatchingTaskType<SingSongTask>(curSyllabusTasks);
    }

    public static GrabYourInstrumentTask GetGyitTaskFromStartupMission()
    {
        List<Task> curSyllabusTasks = GetTasksFromCurrentStartupMission();
        return GetFirstMatchingTaskType<GrabYourInstrumentTask>(curSyllabusTasks);
    }

    /// <summary>
    /// True only outside onboarding mode, when the startup mission has a sing-song task and the
    /// song loaded in gameplay has that task's song id.
    /// </summary>
    public static bool IsInStartupMission()
    {
        if (LocalSaveSystem.InOnboardingMode)
        {
            return false;
        }

        var singSongTask = GetSingSongTaskFromStartupMission();

        if (singSongTask == null)
        {
            return false;
        }

        var songData = MainGameplayController.Instance.SongData;

        if (songData == null)
        {
            return false;

        }

        return singSongTask.SongId == songData.SongId;
    }
}
