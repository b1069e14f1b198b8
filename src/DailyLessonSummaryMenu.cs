/*
 * Builds the end-of-lesson summary. It sorts the learnings of each played mission's syllabus chunk
 * into completed, partly played and not played, then shows up to four practiced skills. If slots
 * remain, it lists upcoming ones. Finally it fills the performance dashboard and tells it whether
 * a skills section is visible.
 */
using System.Collections.Generic;
using System.Linq;
using BririZa.Data;
using BririZa.Data.Growth;
using BririZa.Data.Musical_Instruments;
using BririZa.ExternalDataStructures;
using Newtonsoft.Json;
using UnityEngine;

public class DailyLessonSummaryMenu : DailyLessonMenu
{
	private const int MaxSkillsCount = 4;

	public DLSummaryPerformanceDashboard PerformanceDashboard;
	public DLSummarySkillBlock SkillBlockPrefab;
	public RectTransform SkillsWrapper;

	public override void Initialize()
	{
		base.Initialize();

		var metrics = DailyLessonManager.LessonMetrics;

		var recognizedTaskLearnings = new List<string>();
		var partiallyPlayedLearnings = new List<string>();
		var notPlayedLearnings = new List<string>();

		// After the loop this holds the last played mission's chunk, or null if that mission has
		// none; the preview of the next lesson below depends on it.
		SyllabusChunk chunk = null;
		foreach (var playedMissionId in metrics.PlayedMissionIds)
		{
			chunk = SyllabusManager.CurrentSyllabus.GetChunkOf(playedMissionId);
			if (chunk == null)
			{
				continue;
			}

			if (chunk.CompletionRate >= 1)
			{
				// Completed chunks are inserted at the front, so learnings from later missions
				// come first.
				recognizedTaskLearnings.InsertRange(0, chunk.Learnings);
			}
			else
			{
				// The split follows the completion rate: 0.5 over 3 learnings gives ceil(1.5) = 2
				// partly played and the remaining 1 not played.
				var partiallyPlayedCount = Mathf.CeilToInt(chunk.CompletionRate * chunk.Learnings.Count);
				partiallyPlayedLearnings.AddRange(chunk.Learnings.Take(partiallyPlayedCount));
				notPlayedLearnings.AddRange(chunk.Learnings.Skip(partiallyPlayedCount).Take(chunk.Learnings.Count - partiallyPlayedCount));
			}
		}

		// Shares the four slots between completed and partly played learnings in proportion, with
		// at least one for each list that is not empty.
		var counts = ClampSampleLengths(MaxSkillsCount, 1, new[] { recognizedTaskLearnings.Count, partiallyPlayedLearnings.Count });

		var skillsToDisplay = recognizedTaskLearnings.Take(counts[0]).Concat(partiallyPlayedLearnings.Take(counts[1])).ToList();
		if (skillsToDisplay.Count > 0)
		{
			ObjectEx.InstantiateUGUI(SkillsWrapper, SkillBlockPrefab).Initialize("Today we practiced", skillsToDisplay.Select(s => s + ".").ToArray());
		}

		if (skillsToDisplay.Count < MaxSkillsCount)
		{
			// When nothing is left unplayed but the last chunk is at least 90% complete, the
			// learnings of its next mission are previewed.
			if (notPlayedLearnings.Count == 0 && chunk != null && chunk.CompletionRate >= 0.9f && chunk.NextMissionToPlay != null)
			{
				notPlayedLearnings.AddRange(chunk.NextMissionToPlay.Learnings);
			}

			if (notPlayedLearnings.Count > 0)
			{
				// Fills only the slots left over after the practiced skills.
				ObjectEx.InstantiateUGUI(SkillsWrapper, SkillBlockPrefab).Initialize("Next lesson, we’ll continue with", notPlayedLearnings.Take(Mathf.Min(MaxSkillsCount - skillsToDisplay.Count, notPlayedLearnings.Count)).Select(s => s + ".").ToArray());
			}
		}

		var hasContent = counts.Sum() + notPlayedLearnings.Count > 0;
		SkillsWrapper.gameObject.SetActive(hasContent);

		PerformanceDashboard.Populate(hasContent);
	}

	/// <summary>
	/// Scales each positive length to its share of total, rounds it, clamps it between minValueEach
	/// and the slots still unassigned, and overwrites the input array. For total 4 and lengths 6
	/// and 2: round(3) = 3, leaving 1; round(1) clamped to [1, 1] gives 1. Results can exceed a
	/// list's length, and the callers' Take calls cap them.
	/// </summary>
	private static int[] ClampSampleLengths(int total, int minValueEach, params int[] sourceLengths)
	{
		// A float sum makes the share divide as a float; with an int it would truncate before
		// rounding.
		float availableLength = sourceLengths.Sum();
		var currentMax = total;
		for (int i = 0; i < sourceLengths.Length; i++)
		{
			if (sourceLengths[i] <= 0 || total <= 0)
			{
				// Zero or negative lengths, or a total of 0 or less, become 0 and reserve no
				// slots.
				sourceLengths[i] = 0;
				continue;
			}

			sourceLengths[i] = Mathf.Clamp(Mathf.RoundToInt(total * sourceLengths[i] / availableLength), minValueEach, currentMax);
			currentMax -= sourceLengths[i];
		}

		return sourceLengths;
	}
}
