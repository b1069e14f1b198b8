/*
 * Builds a three-slot call to action by asking a subclass for primary, secondary and tertiary
 * suggestions in that order, with each later step receiving the earlier picks. It also offers a
 * shared status-based suggestion that subclasses can consult first.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public abstract class SongActionSuggester
{
	protected abstract SongActionSuggestion GetPrimarySuggestion();

	protected abstract SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primary);

	protected abstract SongActionSuggestion GetTertiarySuggestion(SongActionSuggestion primary, SongActionSuggestion secondary);

	/// <summary>
	/// Returns the three picks in slot order, with None entries kept in place.
	/// </summary>
	public static IEnumerable<SongActionSuggestion> ToEnumerable(Tuple<SongActionSuggestion, SongActionSuggestion, SongActionSuggestion> callToAction)
	{
		return new SongActionSuggestion[]
		{
			callToAction.Item1,
			callToAction.Item2,
			callToAction.Item3,
		};
	}

	public virtual Tuple<SongActionSuggestion, SongActionSuggestion, SongActionSuggestion> GetCallToAction()
	{
		SongActionSuggestion primarySuggestion = GetPrimarySuggestion();
		SongActionSuggestion secondarySuggestion = GetSecondarySuggestion(primarySuggestion);
		return Tuple.Create(primarySuggestion, secondarySuggestion, GetTertiarySuggestion(primarySuggestion, secondarySuggestion));
	}

	protected static SongActionSuggestion GetStatusSuggestion()
	{
		// Maps the last gameplay notification to a suggestion; any other status yields None, which
		// callers detect by its Type.
		switch (GameplayStatusNotifierUI.LastNotification)
		{
			case GameplayStatusNotifierUI.GamplayStatus.BacktrackTooLoud:
				return SongActionSuggestion.Customize(SongActionSuggestion.PlayAgain, Voiceovers.Voice.SES_TooLoud);
			case GameplayStatusNotifierUI.GamplayStatus.NoMic:
			case GameplayStatusNotifierUI.GamplayStatus.CannotHear:
				return SongActionSuggestion.Troubleshoot;
		}
		return SongActionSuggestion.None;
	}
}
