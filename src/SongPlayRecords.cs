/*
 * Keeps an in-memory, process-wide list of song part plays and answers star queries over it. The
 * list is seeded from a profile's syllabus data, where only parts with stars become entries with
 * score zero, and it then grows as plays are recorded. Every query filters the list by song and
 * part on each call, and nothing is cached. All duplicate plays of a part are kept, and queries
 * take the highest star count among them.
 */
using System.Collections.Generic;
using System.Linq;
using Evaluation;

public static class SongPlayRecords
{
	private static List<AbstractSongPlayInformation> _records;

	static SongPlayRecords()
	{
		_records = new List<AbstractSongPlayInformation>();
		ResetSongPlays();
	}

	public static void ResetSongPlays()
	{
		_records.Clear();
	}

	public static void InitializeFromSyllabusData(Profile syllabusProvider)
	{
		ResetSongPlays();
		if (syllabusProvider == null)
		{
			return;
		}
		// Expects songs mapped to children keyed by part index strings, each with a "stars"
		// number. A missing songs node leaves the list empty.
		DictionaryData songs = syllabusProvider.CurrentSyllabusData.GetChild("songs");
		if (songs == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> songEntry in songs)
		{
			DictionaryData songParts = songs.GetChild(songEntry.Key);
			foreach (KeyValuePair<string, object> partEntry in songParts)
			{
				DictionaryData partData = songParts.GetChild(partEntry.Key);
				int stars = (int)partData.GetLong("stars", 0L);
				if (stars > 0)
				{
					// Part keys are parsed with Convert.ToInt32, so a non-numeric key throws.
					_records.Add(new AbstractSongPlayInformation(songEntry.Key, System.Convert.ToInt32(partEntry.Key), 0, stars));
				}
			}
		}
	}

	public static bool RecordSongPlay(AbstractSongPlayInformation newSongPlay)
	{
		// The best star count is taken before this play is added, so true means the play beats
		// every earlier play of the part. A first play with any stars counts as beating them.
		bool result = newSongPlay.StarCount > GetMaxStarCountForSongPart(newSongPlay.SongId, newSongPlay.SongPartIndex);
		_records.Add(newSongPlay);
		return result;
	}

	public static List<AbstractSongPlayInformation> GetPlaysForSongPart(string songId, int part)
	{
		return _records.Where((AbstractSongPlayInformation r) => r.SongId == songId && r.SongPartIndex == part).ToList();
	}

	public static int GetMaximumPartCountForSongId(string songId)
	{
		List<AbstractSongPlayInformation> playsForSongId = GetPlaysForSongId(songId);
		if (playsForSongId.Count == 0)
		{
			return 0;
		}
		// Takes the best star count of each played part, then the lowest of those: a best of 3 in
		// part 0 and 1 in part 1 gives 1. Parts with no plays are not counted.
		return playsForSongId.GroupBy((AbstractSongPlayInformation r) => r.SongPartIndex, (AbstractSongPlayInformation r) => r.StarCount).Min((IGrouping<int, int> g) => g.Max());
	}

	public static int GetMaxStarCountForSongPart(string songId, int part)
	{
		List<AbstractSongPlayInformation> playsForSongPart = GetPlaysForSongPart(songId, part);
		if (playsForSongPart.Count == 0)
		{
			return 0;
		}
		return playsForSongPart.Max((AbstractSongPlayInformation r) => r.StarCount);
	}

	public static int[] GetPartStarCounts(string songId)
	{
		List<AbstractSongPlayInformation> playsForSongId = GetPlaysForSongId(songId);
		if (playsForSongId.Count == 0)
		{
			return new int[0];
		}
		int highestPartIndex = 0;
		foreach (AbstractSongPlayInformation item in playsForSongId)
		{
			highestPartIndex = System.Math.Max(highestPartIndex, item.SongPartIndex);
		}
		// Plays in parts 0 and 2 give an array of length 3, with part 1 at zero.
		return PopulatePartScores(GetPlaysForSongId(songId), highestPartIndex + 1);
	}

	public static int[] GetPartStarCounts(string songId, int numberOfParts)
	{
		return PopulatePartScores(GetPlaysForSongId(songId), numberOfParts);
	}

	private static int[] PopulatePartScores(List<AbstractSongPlayInformation> songPlays, int numberOfParts)
	{
		int[] starCounts = new int[numberOfParts];
		foreach (AbstractSongPlayInformation songPlay in songPlays)
		{
			// Plays at or past numberOfParts are dropped.
			if (songPlay.SongPartIndex < numberOfParts)
			{
				starCounts[songPlay.SongPartIndex] = System.Math.Max(starCounts[songPlay.SongPartIndex], songPlay.StarCount);
			}
		}
		return starCounts;
	}

	public static List<AbstractSongPlayInformation> GetPlaysForSongId(string songId)
	{
		return _records.Where((AbstractSongPlayInformation record) => record.SongId == songId).ToList();
	}

	public static List<string> GetAllAttemptedSongIds()
	{
		// Each id appears once, including ids seeded from the syllabus.
		return _records.Select((AbstractSongPlayInformation record) => record.SongId).Distinct().ToList();
	}

	/// <summary>
	/// True only for a part other than 0 that has no plays, where a play of the previous part
	/// earned stars. A previous part with no plays at all gives false.
	/// </summary>
	public static bool HaveCompletedEverythingButNext(string songId, int currentSongPartIndex)
	{
		if (currentSongPartIndex == 0)
		{
			return false;
		}
		List<AbstractSongPlayInformation> currentPartPlays = GetPlaysForSongPart(songId, currentSongPartIndex);
		if (currentPartPlays.Count > 0)
		{
			return false;
		}
		List<AbstractSongPlayInformation> previousPartPlays = GetPlaysForSongPart(songId, currentSongPartIndex - 1);
		for (int i = 0; i < previousPartPlays.Count; i++)
		{
			if (previousPartPlays[i].StarCount > 0)
			{
				return true;
			}
		}
		return false;
	}
}
