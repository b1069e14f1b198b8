/*
 * Caches the current profile's master level and its Lead, Rhythm and Knowledge category levels,
 * and raises CurrentMasterLevelChanged only when the master level really changes. Init must run
 * before the cache follows the syllabus-load and profile-update events, and it removes each
 * handler before adding it so that repeated calls never subscribe twice. CheckIfLevelUp takes a
 * snapshot of the category levels, refreshes them, and shows at most one LevelUpPopup, for the
 * first category that rose. Otherwise it invokes the caller's callback directly.
 */
using UnityEngine;
using System;

public static class LevelUp
{
    private static int currentMasterLevel;
    
    public static event System.Action CurrentMasterLevelChanged;

    public static int CurrentMasterLevel 
    {
        get { return currentMasterLevel; }
        private set 
        { 
            // Assigning the value it already holds does nothing, so subscribers are told only
            // about real changes.
            if (currentMasterLevel != value)
            {
                currentMasterLevel = value;
                if (CurrentMasterLevelChanged != null)
                {
                    CurrentMasterLevelChanged();
                }
            }
        }
    }

    public static int CurrentLeadLevel { get; private set; }
    public static int CurrentRhythmLevel { get; private set; }
    public static int CurrentKnowledgeLevel { get; private set; }
    
    public static void Init()
    {
        SyllabusManager.OnSyllabusLoadFinished -= HandleSillabusLoad;
        SyllabusManager.OnSyllabusLoadFinished += HandleSillabusLoad;

        ProfileManager.OnProfileUpdated -= HandleProfileUpdated;
        ProfileManager.OnProfileUpdated += HandleProfileUpdated;
    }
    
    /// <summary>
    /// A failed syllabus load leaves the cached levels as they were.
    /// </summary>
    private static void HandleSillabusLoad(bool loaded)
    {
        if (loaded)
        {
            UpdateLevel();
        }
    }
    
    private static void HandleProfileUpdated(Profile profile)
    {
        UpdateLevel();
    }
    
    private static void UpdateLevel()
    {
        Profile profile = ProfileManager.Instance.Current;
        // If the profile values are fractional, these casts truncate toward zero, so for example
        // 2.9 is stored as 2.
        CurrentMasterLevel = (int)profile.MasterLevel;
        CurrentLeadLevel = (int)profile.GetCategoryLevel("Lead");
        CurrentRhythmLevel = (int)profile.GetCategoryLevel("Rhythm");
        CurrentKnowledgeLevel = (int)profile.GetCategoryLevel("Knowledge");
    }
    
    /// <summary>
    /// When a popup is shown, the callback goes to it and is invoked later from there. It is called
    /// here only when no category rose.
    /// </summary>
    public static void CheckIfLevelUp(Action callback = null)
    {        
        // The previous values must be read before UpdateLevel overwrites them. The master level is
        // not compared.
        int prevLeadLevel = CurrentLeadLevel;
        int prevRhythmLevel = CurrentRhythmLevel;
        int prevKnowledgeLevel = CurrentKnowledgeLevel;
        
        UpdateLevel();
                
        // Knowledge comes first but counts only for the SllabusKnowledge instrument. If Lead goes
        // from 3 to 4 and Rhythm from 2 to 3 in one check, only the Lead popup appears.
        if (CurrentKnowledgeLevel > prevKnowledgeLevel && ProfileManager.CurrentInstrument == Instrument.SllabusKnowledge)
        {
            LevelUpPopup.Show(prevKnowledgeLevel, CurrentKnowledgeLevel, "Knowledge", callback);
        }
        else if (CurrentLeadLevel > prevLeadLevel)
        {
            LevelUpPopup.Show(prevLeadLevel, CurrentLeadLevel, "Lead", callback);
        }
        else if (CurrentRhythmLevel > prevRhythmLevel)
        {
            LevelUpPopup.Show(prevRhythmLevel, CurrentRhythmLevel, "Rhythm", callback);
        }
        else if (callback != null)
        {
            callback();
        }
    }
}
