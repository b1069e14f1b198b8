/*
 * Picks the overview screen buttons from a single number, the song's completion estimate, read
 * once at construction. An estimate of 0 or 1 suggests Practice, with Play second. Any other
 * estimate suggests Play, with Perfect second only at exactly 4.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Suggestion that is given to the overview screen when song is selected from a song catalog.
/// </summary>
public class SongOverviewActionSuggestion : SongActionSuggestionBase
{
	private int completionEstimate;

	public SongOverviewActionSuggestion(SongData song)
	{
		completionEstimate = SongCompletionEstimator.Estimate(song.SongId);
	}

	protected override SongActionSuggestion GetPrimarySuggestion()
	{
		switch(completionEstimate)
		{
			case 0:
			case 1:
				return SongActionSuggestion.Practice;
			default:
				return SongActionSuggestion.Play;
		}
	}

	protected override SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primarySuggestion)
	{
		switch (primarySuggestion.Type)
		{
			case SongActionType.Play:
				if (completionEstimate == 4)
					return SongActionSuggestion.Perfect;
				break;
			case SongActionType.Practice:
				return SongActionSuggestion.Play;
			default:
				break;
		}
		return SongActionSuggestion.None;
	}
}
