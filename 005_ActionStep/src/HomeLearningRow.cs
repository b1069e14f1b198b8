#pragma warning disable 0649
using System.Collections.Generic;
using System.Linq;
using SelfProgressionContent;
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

    /// <summary>
    /// Called on every enable, so the row refreshes its missions each time it becomes visible.
    /// </summary>
    private void Populate()
    {
        foreach (Transform child in itemsRoot)
        {
            GameObject.Destroy(child.gameObject);
        }

        itemsRoot.InstantiateAndPrepare(dailyLessonPrefab);

        var missions = new List<MissionData>();
        var categories = new List<SelfProgressionCategory>();

        // The Start category is requested only when master level is at least 1.
        if (LegacySingleton<MainGameInformation>.Instance.Current.MasterLevel >= 1f)
        {
            categories.Add(SelfProgressionCategory.Start);
        }

        if (MainGameInformation.LegacyCurrentInstrument == Instrument.Drums)
        {
            categories.Add(SelfProgressionCategory.Lead);
        }
        else if (MainGameInformation.LegacyCurrentInstrument == Instrument.Bass)
        {
            categories.Add(SelfProgressionCategory.Knowledge);
        }

        // Only categories that are unlocked produce a mission. An empty list yields just the daily
        // lesson.
        var unlockedCategories = SelfProgressionManager.GetUnlockedCategories(categories.ToArray());

        foreach (var category in unlockedCategories)
        {
            var mission = SelfProgressionManager.GetNextGuidedMission(category, false);
            // Different categories can return the same next mission, so duplicates are skipped.
            if (!missions.Contains(mission))
            {
                missions.Add(mission);
            }
        }

        // Move rhythm Category on drums to first if possible
        if (MainGameInformation.LegacyCurrentInstrument == Instrument.Drums)
        {
            var rhythmMission = missions.FirstOrDefault(e => e.Category == SelfProgressionCategory.Rhythm.ToString());
            if (rhythmMission != null)
            {
                missions.Remove(rhythmMission);
                missions.Insert(0, rhythmMission);
            }
        }

        foreach (var missionData in missions)
        {
            // Skill-test missions use their own prefab. Both prefabs share the base view type.
            var view = missionData.IsSkillTest ? (HomeMissionViewBase)skillTestPrefab : missionPrefab;
            var mission = itemsRoot.InstantiateAndPrepare(view);
            mission.Initialize(missionData);
        }
    }
}
