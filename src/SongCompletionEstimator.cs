/// <summary>
/// How far the player has got with a song, as 0 to 4 stars (4 is gold): the weakest of the song's
/// parts in the stars of the signed-in profile, 0 for a song never played.
/// </summary>
public static class SongCompletionEstimator
{
	public static int Estimate(string songId)
	{
		int[] stars = SongProgress.GetStars(songId);
		if (stars.Length == 0)
		{
			return 0;
		}

		int lowest = 4;
		foreach (int value in stars)
		{
			if (value < lowest)
			{
				lowest = value;
			}
		}
		return lowest < 0 ? 0 : lowest;
	}
}
