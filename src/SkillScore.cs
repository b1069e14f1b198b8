/// <summary>
/// Holds one skill result: level, timing, accuracy and a skipped flag. Only the constructor sets
/// them.
/// </summary>
public class SkillScore
{
	public SkillScore(float level, float timing, float accuracy, bool skipped)
	{
		Level = level;
		Timing = timing;
		Accuracy = accuracy;
		Skipped = skipped;
	}

	public float Level
	{
		get;
		private set;
	}

	public float Timing
	{
		get;
		private set;
	}

	public float Accuracy
	{
		get;
		private set;
	}

	public bool Skipped
	{
		get;
		private set;
	}
}
