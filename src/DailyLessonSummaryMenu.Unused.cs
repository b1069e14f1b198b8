/*
 * Builds the lesson summary screen. From the missions played it sorts learnings into practiced,
 * touched-on and future lists. It shows up to four learned skills and uses the remaining slots for
 * upcoming ones. It hides the skills area when nothing is counted and then fills the performance
 * dashboard.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class DailyLessonSummaryMenu : DailyLessonMenu
{
    private const int MaxSkillsCount = 4;

    public DLSummaryPerformanceDashboard PerformanceDashboard;
    public DLSummarySkillBlock SkillBlockPrefab;
    public RectTransform SkillsWrapper;

    public override void Initialize(DailyLessonState lessonState, System.Action acceptCallback)
    {
        base.Initialize(lessonState, acceptCallback);

        DailyLessonMetrics metrics = lessonState.Metrics;

        List<string> practicedSkills = new List<string>();
        List<string> touchedOnSkills = new List<string>();
        List<string> futureSkills = new List<string>();

        // Declared outside the loop, so afterwards it holds the lookup for the last played id;
        // that is null if that id was not in the syllabus.
        SyllabusMission syllabusMission = null;
        foreach (string playedMission in metrics.PlayedMissionIds)
        {
            syllabusMission = SyllabusCache.CurrentSyllabus.Find(playedMission);
            if (syllabusMission == null) continue;

            if (syllabusMission.CompletionRate >= 1f)
            {
                // Fully completed missions insert their learnings at the front, so a later
                // mission's learnings come before an earlier one's.
                practicedSkills.InsertRange(0, syllabusMission.Learnings);
            }
            else
            {
                // Partly completed missions split learnings by the rate rounded up, e.g. rate 0.5
                // with 3 learnings gives 2 touched-on and 1 future.
                var practicedLearningsCount = Mathf.CeilToInt(syllabusMission.CompletionRate * syllabusMission.Learnings.Count);
                touchedOnSkills.AddRange(syllabusMission.Learnings.Take(practicedLearningsCount));
                futureSkills.AddRange(syllabusMission.Learnings.Skip(practicedLearningsCount).Take(syllabusMission.Learnings.Count - practicedLearningsCount));
            }
        }

        // Shares four slots between practiced and touched-on counts, e.g. 6 and 2 give shares 3
        // and 1.
        int[] sampleLengths = ClampSampleLengths(MaxSkillsCount, 1, practicedSkills.Count, touchedOnSkills.Count);
        // Take clips a share larger than its list, e.g. counts 1 and 1 give shares 2 and 2 but
        // only 2 skills.
        List<string> learnedSkills = practicedSkills.Take(sampleLengths[0]).Concat(touchedOnSkills.Take(sampleLengths[1])).ToList();

        if (learnedSkills.Count > 0)
        {
            // NB: format learnings with a trailing dot (sentence).
            SkillsWrapper.InstantiateAndPrepare(SkillBlockPrefab)
                .Initialize("Today we practiced", learnedSkills.Select(l => l + ".").ToArray());
        }

        // last syllabus mission is always reviewable, so checking the length will prevent listing all of the skills from it.
        if (learnedSkills.Count < MaxSkillsCount)
        {
            // attach the future skills when the current mission is completed;
            if (futureSkills.Count == 0 && syllabusMission != null && syllabusMission.CompletionRate >= 0.9f && syllabusMission.NextMissionToPlay != null)
            {
                // The next mission's learnings are used only when no partial mission produced
                // future skills and the last looked-up mission is at least 90% complete.
                futureSkills.AddRange(syllabusMission.NextMissionToPlay.Learnings);
            }

            // Future skills fill only the slots left after the learned ones, e.g. 3 learned skills
            // leave 1 slot.
            if (futureSkills.Count > 0)
            {
                // NB: format learnings with a trailing dot (sentence).
                SkillsWrapper.InstantiateAndPrepare(SkillBlockPrefab)
                    .Initialize("Next lesson, we’ll continue with", futureSkills.Take(Mathf.Min(MaxSkillsCount - learnedSkills.Count, futureSkills.Count)).Select(l => l + ".").ToArray());
            }
        }

        // The count includes every future skill, even those not shown or not reached when four
        // skills were learned. The same flag tells the dashboard to use its shorter heading.
        bool wrapperActive = sampleLengths.Sum() + futureSkills.Count > 0;
        SkillsWrapper.gameObject.SetActive(wrapperActive);

        PerformanceDashboard.Populate(metrics, wrapperActive);
    }

    /// <summary>
    /// Gives each nonzero input a share of limit in proportion to its size. Each share is clamped
    /// between minimum and what is still unassigned, and a zero input gets 0. For 6 and 2 with
    /// limit 4: round(24/8)=3, leaving 1; then round(8/8)=1. The inputs array is overwritten and
    /// returned.
    /// </summary>
    private static int[] ClampSampleLengths(int limit, int minimum, params int[] inputs)
    {
        float maximum = inputs.Sum();
        int sums = limit;
        for (int i = 0; i < inputs.Length; ++i)
        {
            if (inputs[i] <= 0 || limit <= 0)
            {
                inputs[i] = 0;
            }
            else
            {
                inputs[i] = Mathf.Clamp(Mathf.RoundToInt(limit * inputs[i] / maximum), minimum, sums);
                sums -= inputs[i];
            }
        }

        return inputs;
    }
}
