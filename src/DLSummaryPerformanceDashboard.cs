/*
 * Fills the summary's performance area from DailyLessonManager.LessonMetrics: two headings, the
 * star counts, and then rows of metrics. Each row is a performance display prefab placed under
 * MetricDisplaysWrapper, and it spawns one value widget and two dial widgets. There is always a
 * notes row; a chords row is added only when chords were evaluated.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DLSummaryPerformanceDashboard : MonoBehaviour
{
	public Text Heading1;
	public Text Heading2;
	public DLSummaryStarsDisplay StarsDisplay;
	public RectTransform MetricDisplaysWrapper;
	public DLSummaryPerformanceDisplay PerformanceDisplayPrefab;

	public void Populate(bool contentIsDisplayed)
	{
		var metrics = DailyLessonManager.LessonMetrics;

		// contentIsDisplayed is true when the summary menu shows its skills section, and this
		// picks the shorter heading.
		Heading1.text = contentIsDisplayed ? "You earned" : "In today’s lesson, you earned";

		StarsDisplay.Populate(metrics.SilverStars, metrics.GoldStars);

		Heading2.text = $"played <b>{metrics.PlayedTaskCount}</b> songs, and scored";

		// Hit rate is successes divided by evaluations; for example, 18 of 24 notes gives 0.75.
		// With zero evaluations it shows 0 instead of dividing.
		PerformanceMetric[] notesRateMetrics =
		{
			new PerformanceMetric(PerformanceMetricType.Value, "Notes", metrics.SuccessfulNotes),
			new PerformanceMetric(PerformanceMetricType.Dial, "Hit rate", metrics.EvaluatedNotes > 0 ? (float)metrics.SuccessfulNotes / metrics.EvaluatedNotes : 0),
			new PerformanceMetric(PerformanceMetricType.Dial, "Accuracy", metrics.AccuracyAverageNotes)
		};

		ObjectEx.InstantiateUGUI(MetricDisplaysWrapper, PerformanceDisplayPrefab).Populate(notesRateMetrics);

		// Lessons with no evaluated strumming chords show only the notes row.
		if (metrics.EvaluatedStrummingChords > 0)
		{
			PerformanceMetric[] strummingChordRateMetrics =
			{
				new PerformanceMetric(PerformanceMetricType.Value, "Chords", metrics.SuccessfulStrummingChords),
				new PerformanceMetric(PerformanceMetricType.Dial, "Hit rate", metrics.EvaluatedStrummingChords > 0 ? (float)metrics.SuccessfulStrummingChords / metrics.EvaluatedStrummingChords : 0),
				new PerformanceMetric(PerformanceMetricType.Dial, "Accuracy", metrics.AccuracyAverageStrummingChords)
			};

			ObjectEx.InstantiateUGUI(MetricDisplaysWrapper, PerformanceDisplayPrefab).Populate(strummingChordRateMetrics);
		}
	}
}
