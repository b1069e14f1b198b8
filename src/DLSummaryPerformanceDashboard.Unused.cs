/*
 * Fills the lesson summary dashboard with two headings, the silver and gold star counts, and rows
 * of metrics. The first row covers notes. A second row covers strumming chords and is added only
 * when chords were evaluated. Each row is a new instance of the performance display prefab placed
 * under the wrapper. Each row gets three metrics in order: a count shown as a value, then hit rate
 * and accuracy shown as dials.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Privaren.Models;

public class DLSummaryPerformanceDashboard : MonoBehaviour
{
    public Text Heading1;
    public Text Heading2;
    public DLSummaryStarsDisplay StarsDisplay;

    public RectTransform MetricDisplaysWrapper;
    public DLSummaryPerformanceDisplay PerformanceDisplayPrefab;

    public void Populate(DailyLessonMetrics metrics, bool deemphasizeHeadings)
    {
        // When deemphasizeHeadings is true the shorter wording is used.
        Heading1.text = deemphasizeHeadings ? "You earned" : "In today’s lesson, you earned";
        StarsDisplay.Populate(metrics.SilverStars, metrics.GoldStars);

        Heading2.text = string.Format("played <b>{0}</b> songs, and scored", metrics.PlayedTaskCount);

        // Hit rate is successes over evaluated notes as a float, e.g. 30 of 40 gives 0.75. With no
        // evaluated notes it is 0, so there is no division by zero and the dial still gets a
        // float.
        List<DLSummaryMetricData> metricsToConfigureFor = new List<DLSummaryMetricData>()
        {
            new DLSummaryMetricData(DLSummaryMetricType.Value, "Notes", metrics.SuccessfulNotes),
            new DLSummaryMetricData(DLSummaryMetricType.Dial, "Hit rate", metrics.EvaluatedNotes > 0 ?
                (float)metrics.SuccessfulNotes / (float)metrics.EvaluatedNotes : 0),
            new DLSummaryMetricData(DLSummaryMetricType.Dial, "Accuracy", metrics.AccuracyAverageNotes)
        };
        // Each call creates a separate row and passes the list as an array to its params Populate.
        MetricDisplaysWrapper.InstantiateAndPrepare(PerformanceDisplayPrefab)
            .Populate(metricsToConfigureFor.ToArray());

        // The chord row is built only when at least one strumming chord was evaluated.
        if (metrics.EvaluatedStrummingChords > 0)
        {
            metricsToConfigureFor = new List<DLSummaryMetricData>()
            {
                new DLSummaryMetricData(DLSummaryMetricType.Value, "Chords", metrics.SuccessfulStrummingChords),
                new DLSummaryMetricData(DLSummaryMetricType.Dial, "Hit rate", metrics.EvaluatedStrummingChords > 0 ?
                    (float)metrics.SuccessfulStrummingChords / (float)metrics.EvaluatedStrummingChords : 0),
                new DLSummaryMetricData(DLSummaryMetricType.Dial, "Accuracy", metrics.AccuracyAverageStrummingChords)
            };
            MetricDisplaysWrapper.InstantiateAndPrepare(PerformanceDisplayPrefab)
                .Populate(metricsToConfigureFor.ToArray());
        }
    }
}
