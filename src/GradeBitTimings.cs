/// <summary>
/// How close a played event came to its beat: the five timing grades the score counts, from early
/// to late (ScoreCalculator keeps one counter a grade, in this order).
/// </summary>
public enum GradeBitTimings
{
	Early,
	BitEarly,
	Perfect,
	BitLate,
	Late
}
