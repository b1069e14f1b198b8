/*
 * Adds up correct and total events across several song plays and compares them with a pass
 * fraction. Create computes the totals and then SuccessRatio; Passed and MoreNotesNeededToPass are
 * recomputed on each read from the stored totals and threshold.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// sums up the skill test scores and checks them against the pass threshold
public class SkillTestResult
{
    private float passThreshold;

    private SkillTestResult(List<SongPlayInformation> skillData, float passThreshold)
    {
        this.passThreshold = passThreshold;
        TotalCorrectlyPlayedEvents = skillData.Sum(score => score.TotalCorrectlyPlayedEvents);
        TotalEvents = skillData.Sum(score => score.EventsInPart);
    }

    public float SuccessRatio { get; private set; }

    public int TotalCorrectlyPlayedEvents { get; private set; }

    public int TotalEvents { get; private set; }

    public static SkillTestResult Create(List<SongPlayInformation> skillData, float passThreshold)
    {
        SkillTestResult result = new SkillTestResult(skillData, passThreshold);
        result.CalculateSuccessRatio();
        return result;
    }

    private void CalculateSuccessRatio()
    {
        // With zero total events this is a float 0/0, which gives NaN instead of throwing.
        SuccessRatio = (float)TotalCorrectlyPlayedEvents / (float)TotalEvents;
    }

    public bool Passed
    {
        get
        {
            return MoreNotesNeededToPass == 0;
        }
    }

    public int MoreNotesNeededToPass
    {
        get
        {
            // Example: threshold 0.75 and 10 events need ceil(7.5) = 8; with 6 correct this
            // returns 2, with 8 it returns 0, and with 9 the comparison clamps to 0.
            int notesNeeded = Mathf.CeilToInt(passThreshold * TotalEvents);
            int notesMissing = notesNeeded - TotalCorrectlyPlayedEvents;
            return TotalCorrectlyPlayedEvents > notesNeeded ? 0 : notesMissing;
        }
    }
}
