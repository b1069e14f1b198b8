using UnityEngine;
using UniRx;


/// <summary>
/// Class that provides the correct suggestion for both the primary and
/// secondary action buttons based on the players settings, performance
/// and the song that has just been played.
/// </summary>
public abstract class SongActionSuggestionBase
{
	#region Suggestion Generation

	/// <summary>
	/// Gets the most powerfull suggestion based on the parameters.
	/// </summary>
	/// <returns>The primary action.</returns>
	protected abstract SongActionSuggestion GetPrimarySuggestion();

	/// <summary>
	/// Gets a secondary action based on the primary action suggestion.
	/// </summary>
	/// <returns>The secondary action.</returns>
	/// <param name="primarySuggestion">Primary suggestion.</param>
	protected abstract SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primarySuggestion);

	/// <summary>
	/// Gets the primary and secondary action suggestion based on the song piece that has been played.
	/// </summary>
	public UniRx.Tuple<SongActionSuggestion, SongActionSuggestion> GetSuggestions()
	{
		// The primary is built first and only once, because the secondary is chosen from it.
		SongActionSuggestion primary = GetPrimarySuggestion();
		return UniRx.Tuple.Create(primary, GetSecondarySuggestion(primary));
	}
	#endregion

}
