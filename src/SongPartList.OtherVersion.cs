/*
 * Builds and refreshes the rows of a song's part list, either every part or just one. Rows are
 * reused when their count matches and rebuilt otherwise. PopulatePart works out each row's stars,
 * from the current play's records on the end screen and from saved scores elsewhere. It returns
 * whether the next part is locked, so once a part is locked or has zero stars, every later part is
 * locked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(DynamicScrollRect))]
public class SongPartList : MonoBehaviour
{
	public const float TimeBetweenPartAnimations = 0.6f;
	public const float TimeBeforeAnimations = 0.7f;

	public SongPartItem SongPartItemPrefab;

	public SongRecord SongData { get; private set; }
	public ExerciseData ExerciseData { get; private set; }
	public bool Locked { get; private set; }
	public int? Part { get; private set; }
	public bool EndScreen { get; private set; }

	private DynamicScrollRect scrollRect;
	private List<SongPartItem> partItems = new List<SongPartItem>();

	public void Initialize(SongRecord data, ExerciseData exerciseData, bool locked, int? part, bool endScreen)
	{
		this.scrollRect = GetComponent<DynamicScrollRect>();
		SongData = data;
		ExerciseData = exerciseData;
		Locked = locked;
		Part = part;
		EndScreen = endScreen;

		if (part != null)
		{
			PopulateOnePart();
		}
		else
		{
			PopulateAllParts();
		}

		// Only the last row hides its separator line.
		for (int i = 0; i < partItems.Count; i++)
		{
			partItems[i].Line.gameObject.SetActive(i < partItems.Count - 1);
		}
	}

	private void PopulateAllParts()
	{
		// For example, 3 existing rows for a 4-part song are all destroyed and rebuilt; a matching
		// count reuses the rows in place.
		bool newParts = partItems.Count != SongData.AuxData.PartCount;

		if (newParts)
		{
			foreach (SongPartItem item in partItems)
			{
				Destroy(item.gameObject);
			}
			partItems.Clear();
		}

		bool locked = Locked;

		for (int i = 0; i < SongData.AuxData.PartCount; i++)
		{
			// Each part's result becomes the next part's locked input.
			locked = PopulatePart(i, locked, newParts, EndScreen);
		}

		scrollRect.Initialize();
	}

	private void PopulateOnePart()
	{
		bool newParts = partItems.Count != 1;

		if (newParts)
		{
			foreach (SongPartItem item in partItems)
			{
				Destroy(item.gameObject);
			}
			partItems.Clear();
		}

		PopulatePart((int)Part, Locked, newParts, EndScreen);

		scrollRect.Initialize();
	}

	private bool PopulatePart(int i, bool locked, bool newParts, bool endScreen)
	{
		int? stars;

		if (locked)
		{
			stars = null;
		}
		else if (endScreen)
		{
			List<SongScoreRecord> records = ScoringHandler.Instance.CurrentSongRecords;
			IEnumerable<SongScoreRecord> partRecords = records.Where((e) => e.SongId == SongData.SongId && e.SongPartIndex == i);
			// Best star count among this play's records for the part, or 0 if it has none.
			stars = partRecords.Select(e => e.StarCount).DefaultIfEmpty(0).Max();
		}
		else
		{
			stars = SongScores.GetStars(SongData.SongId, i);
		}

		SongPartItem currentItem;

		if (newParts)
		{
			currentItem = PrefabHelper.InstantiateAndPrepare(scrollRect.Content, SongPartItemPrefab);
		}
		else
		{
			if (Part == null)
			{
				currentItem = partItems[i];
			}
			else
			{
				currentItem = partItems[0];
			}
		}

		// Rows animate only on the end screen, in sequence: part 2 starts at 0.7 + 2 × 0.6 = 1.9
		// seconds.
		currentItem.Initialize(
			SongData,
			ExerciseData,
			i,
			stars,
			endScreen,
			TimeBeforeAnimations + (i * TimeBetweenPartAnimations));

		if (newParts)
		{
			partItems.Add(currentItem);
		}

		// For example, stars 0 locks the next part, and a locked part (stars null) keeps the chain
		// locked.
		return locked || stars == 0;
	}
}
