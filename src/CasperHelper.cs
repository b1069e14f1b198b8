/*
 * Static lookups for the tasks of the current syllabus's root mission, which return results only
 * when that syllabus is for ukulele. GetCurrentMissionTasks feeds the generic type search, which
 * the song and secondary task getters wrap. IsPlayingMissionSong compares the found task's SongId
 * with the song loaded in gameplay.
 */
using System.Collections.Generic;
using Chart;
using Privaren.Update.Manifest;
using mixpanel;
using UnityEngine.SceneManagement;

public static class CasperHelper
{
	public static List<EGKTaBB> GetCurrentMissionTasks()
	{
		VeOPTIf syllabus = CurrentState.CurrentSyllabus;
		if (syllabus == null || syllabus.GetInstrument() != Instrument.Ukulele) {
			return null;
		}
		DBWBAAA mission = syllabus.GetRootMission();
		if (mission == null) {
			return null;
		}
		return mission.Tasks;
	}

	public static T GetFirstMatchingTaskType<T>(List<EGKTaBB> tasks) where T : EGKTaBB
	{
		if (tasks == null) {
			return default(T);
		}
		// Find returns null when no task matches, so the cast yields null too.
		return (T)((object)tasks.Find((EGKTaBB task) => task is T));
	}

	public static fNVXEbf GetSongTask()
	{
		List<EGKTaBB> list = GetCurrentMissionTasks();
		return GetFirstMatchingTaskType<fNVXEbf>(list);
	}

	public static LcWAcSf GetSecondaryTask()
	{
		List<EGKTaBB> list = GetCurrentMissionTasks();
		return GetFirstMatchingTaskType<LcWAcSf>(list);
	}

	public static bool IsPlayingMissionSong()
	{
		if (OPAcXae.InOnboardingMode)
		{
			return false;
		}
		fNVXEbf songTask = GetSongTask();
		if (songTask == null)
		{
			return false;
		}
		Song loadedSongData = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData;
		return !(loadedSongData == null) && songTask.SongId == loadedSongData.SongId;
	}
}
