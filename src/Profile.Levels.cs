using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The levels half of the profile: the skill levels that the syllabus data holds under "levels"
/// ("Knowledge", "Lead", "Rhythm") and the player's level made from them.
/// </summary>
public partial class Profile
{
    /// <summary>
    /// The player's level: the mean of the Lead and Rhythm levels of the syllabus data ("levels"), the
    /// Knowledge level while both are 0; on bass the Rhythm level.
    /// </summary>
    public float MasterLevel
    {
        get
        {
            DictionaryData levels = CurrentSyllabusData.GetChild("levels");
            if (levels == null || levels.Count == 0)
            {
                return 0f;
            }
            float knowledge = levels.GetFloat("Knowledge", 0f);
            float lead = levels.GetFloat("Lead", 0f);
            float rhythm = levels.GetFloat("Rhythm", 0f);
            float level = (lead + rhythm) / 2f;
            if (level == 0f)
            {
                return knowledge;
            }
            return ProfileManager.CurrentInstrument == Instrument.Bass ? rhythm : level;
        }
    }

    /// <summary>The player's level from given Knowledge, Lead and Rhythm levels, by the rule of MasterLevel
    /// (a public profile's levels, with its own instrument).</summary>
    public static float CalculateMasterLevel(float knowledge, float lead, float rhythm, Instrument instrument)
    {
        float level = (lead + rhythm) / 2f;
        if (level == 0f)
        {
            return knowledge;
        }
        return instrument == Instrument.Bass ? rhythm : level;
    }

    /// <summary>The level of another player (a friend, a leaderboard row) from the "Knowledge", "Lead" and
    /// "Rhythm" levels sent for them, by the rule of MasterLevel on the current instrument; 0 with no levels.</summary>
    public static float MasterLevelFromDict(Dictionary<string, float> levels)
    {
        if (levels.Count == 0)
        {
            return 0f;
        }
        float knowledge, lead, rhythm;
        levels.TryGetValue("Knowledge", out knowledge);
        levels.TryGetValue("Lead", out lead);
        levels.TryGetValue("Rhythm", out rhythm);
        return CalculateMasterLevel(knowledge, lead, rhythm, ProfileManager.CurrentInstrument);
    }

    /// <summary>The level of a skill ("Knowledge", "Lead", "Rhythm"); 0 when the player has none yet.</summary>
    public float GetCategoryLevel(string skill)
    {
        DictionaryData levels = CurrentSyllabusData.GetChild("levels");
        return levels == null ? 0f : levels.GetFloat(skill, 0f);
    }

    /// <summary>The Knowledge, Lead and Rhythm levels of the syllabus being played.</summary>
    public Dictionary<MissionCategory, float> Levels
    {
        get
        {
            var levels = new Dictionary<MissionCategory, float>();
            foreach (var category in new[] { MissionCategory.Knowledge, MissionCategory.Lead, MissionCategory.Rhythm })
            {
                levels[category] = GetCategoryLevel(category.ToString());
            }
            return levels;
        }
    }

    /// <summary>Raises the level of a skill ("Knowledge", "Lead", "Rhythm") to at least the given level.</summary>
    public void SetSkillLevel(float level, string skill)
    {
        DictionaryData levels = CurrentSyllabusData.GetChild("levels") ?? new DictionaryData(true);
        levels.Set(skill, Mathf.Max(levels.GetFloat(skill, 0f), level));
        CurrentSyllabusData.SetProgress("levels", levels);
    }

    /// <summary>The stars the player has in the tasks of the current syllabus's missions of a category.</summary>
    public float GetCategoryStars(string category)
    {
        Syllabus syllabus = Syllabi.CurrentSyllabus;
        if (syllabus == null)
        {
            return 0f;
        }
        return syllabus.Missions.Values.Where(mission => mission.Category == category).SelectMany(mission => mission.Tasks).Sum(task => (float)task.Stars);
    }
}
