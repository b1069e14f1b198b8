/*
 * Holds one lesson's results for the JSON fields given in its attributes: note and chord counts,
 * star totals, task counts, accuracy averages and played mission ids. It also provides a helper
 * that merges two weighted averages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BririZa.ExternalDataStructures
{
	public class LessonMetrics
	{
		public LessonMetrics()
		{
			// Starts as an empty list so code that loops over it, such as the summary menu, works
			// before any mission is recorded.
			PlayedMissionIds = new List<string>();
		}

		[JsonProperty("evaluated_notes")]
		public int EvaluatedNotes { get; set; }

		[JsonProperty("successful_notes")]
		public int SuccessfulNotes { get; set; }

		[JsonProperty("evaluated_chords")]
		public int EvaluatedStrummingChords { get; set; }

		[JsonProperty("successful_chords")]
		public int SuccessfulStrummingChords { get; set; }

		[JsonProperty("silver_stars")]
		public int SilverStars { get; set; }

		[JsonProperty("gold_stars")]
		public int GoldStars { get; set; }

		[JsonProperty("played_task_count")]
		public int PlayedTaskCount { get; set; }

		[JsonProperty("completed_task_count")]
		public int CompletedTaskCount { get; set; }

		[JsonProperty("skipped_task_count")]
		public int SkippedTaskCount { get; set; }

		[JsonProperty("accuracy_avg_notes")]
		public float AccuracyAverageNotes { get; set; }

		[JsonProperty("accuracy_avg_chords")]
		public float AccuracyAverageStrummingChords { get; set; }

		[JsonProperty("played_missions")]
		public List<string> PlayedMissionIds { get; set; }

		public static float GetCombinedAverage(float x, int weightX, float y, int weightY)
		{
			// For x = 0.8 with weight 3 and y = 0.5 with weight 1, the result is (0.5 + 2.4) / 4 =
			// 0.725. If the weights sum to zero, the float division gives NaN or infinity instead
			// of throwing.
			return (weightY * y + x * weightX) / (weightY + weightX);
		}
	}
}
