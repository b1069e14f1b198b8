/// <summary>
/// The chord chart's evaluation mode, the remote setting Retention.ChordChartEvaluationMode read as this
/// type; with None the chord chart plays without evaluation.
/// </summary>
public enum OIMkiHa
{
    None,
}
