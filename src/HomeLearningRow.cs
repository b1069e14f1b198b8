/*
 * Rebuilds the learning row each time it is enabled. The daily lesson item comes first, followed
 * by one view for each distinct furthest mission from the categories that aren't left out. Skill
 * tests use their own prefab.
 */
#pragma warning disable 0649
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HomeLearningRow : MonoBehaviour
{
    [SerializeField] private HomeDailyLessonItem dailyLessonPrefab;
    [SerializeField] private HomeMissionView missionPrefab;
    [SerializeField] private HomeSkillTestMissionView skillTestPrefab;
    [SerializeField] private Transform itemsRoot;

    private void OnEnable()
    {
        Populate();
    }

    private void Populate()
    {
        // Clearing the children stops repeated enables from stacking duplicate views.
        foreach (Transform child in itemsRoot)
        {
            GameObject.Destroy(child.gameObject);
        }

        itemsRoot.InstantiateAndPrepare(dailyLessonPrefab);

        var missions = new List<Mission>();
        var categories = new List<MissionCategory>();

        // The categories listed here are left out: Start once the master level is at least 1,
        // Lead on drums and Knowledge on bass.
        if (SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel >= 1f)
        {
            categories.Add(MissionCategory.Start);
        }

        if (ProfileManager.CurrentInstrument == Instrument.Drums)
        {
            categories.Add(MissionCategory.Lead);
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Bass)
        {
            categories.Add(MissionCategory.Knowledge);
        }

        // Every category not left out gives its furthest mission.
        var unlockedCategories = MissionProgress.GetAllCategoriesExcept(categories.ToArray());

        foreach (var category in unlockedCategories)
        {
            var mission = MissionProgress.GetFurthestMission(category, false);
            // Two categories can give the same furthest mission, and it is listed once.
            if (!missions.Contains(mission))
            {
                missions.Add(mission);
            }
        }

        // Move rhythm Category on drums to first if possible
        if (ProfileManager.CurrentInstrument == Instrument.Drums)
        {
            // Category is a string, so it is compared with the enum name.
            var rhythmMission = missions.FirstOrDefault(e => e.Category == MissionCategory.Rhythm.ToString());
            if (rhythmMission != null)
            {
                missions.Remove(rhythmMission);
                missions.Insert(0, rhythmMission);
            }
        }

        // Views are created in list order, so the moved rhythm mission comes right after the daily
        // lesson.
        foreach (var missionData in missions)
        {
            // The cast gives both branches the type HomeMissionViewBase, so either prefab is
            // instantiated and initialized alike.
            var view = missionData.IsSkillTest ? (HomeMissionViewBase)skillTestPrefab : missionPrefab;
            var mission = itemsRoot.InstantiateAndPrepare(view);
            mission.Initialize(missionData);
        }
    }
}
