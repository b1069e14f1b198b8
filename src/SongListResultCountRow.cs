/*
 * Renders a search summary row with two lines: one counts the collections and songs found, and an
 * optional one shows the level range with each bound in its level colour. Every property setter,
 * and SetFilter, rebuilds both texts at once, so the values can be set in any order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class SongListResultCountRow : MonoBehaviour {
	/// <summary>
	/// The arguments are min, min colour, max and max colour, and the colours are six-digit hex
	/// from ColorUtility. For 3 to 7 this gives "Level &lt;color=#RRGGBB&gt;3&lt;/color&gt; –
	/// &lt;color=#RRGGBB&gt;7&lt;/color&gt;".
	/// </summary>
	private const string LevelStatusFormat = "Level <color=#{1}>{0}</color> – <color=#{3}>{2}</color>";

	[SerializeField]
	private Text resultsText;
	[SerializeField]
	private Text filterText;

	private int songCount;
	private int collectionCount;

	private bool isFilterActive;
	private int filterMin;
	private int filterMax;

	private bool isTotalCountShown = true;

	public int SongCount {
		get {
			return songCount;
		}
		set {
			songCount = value;
			UpdateText ();
		}
	}

	public int CollectionCount {
		get {
			return collectionCount;
		}
		set {
			collectionCount = value;
			UpdateText ();
		}
	}

	public bool IsTotalCountShown {
		get {
			return isTotalCountShown;
		}
		set {
			isTotalCountShown = value;
			UpdateText ();
		}
	}

	public bool IsFilterActive {
		get {
			return isFilterActive;
		}
		set {
			isFilterActive = value;
			UpdateText ();
		}
	}

	/// <summary>
	/// Stores the bounds before setting IsFilterActive, because that setter redraws the row and
	/// must already see them.
	/// </summary>
	public void SetFilter (int min, int max) {
		filterMin = min;
		filterMax = max;
		IsFilterActive = true;
	}

	/// <summary>
	/// Only clears the field; the shown texts keep their content until the next setter call.
	/// </summary>
	private void Start () {
		isFilterActive = false;
	}

	private void UpdateText () {
		// With 2 collections and 1500 songs this builds "Found 2 collections, 1,500 songs"; when
		// both counts are zero it builds "Found no results".
		string formattedResultsText = "Found ";

		if (collectionCount == 0 && songCount == 0)
			formattedResultsText += "no results";
		else {
			if (collectionCount > 0)
				formattedResultsText += GetFormattedCount (collectionCount) + " collections";
			if (songCount > 0) {
				if (collectionCount > 0)
					formattedResultsText += ", ";
				formattedResultsText += GetFormattedCount (songCount) + " songs";
			}
		}

		string formattedFilterText;

		if (isFilterActive)
			formattedFilterText = GetFormattedFilters ();
		else
			formattedFilterText = string.Empty;

		resultsText.text = formattedResultsText;
		// The results line is still rebuilt while hidden, so turning IsTotalCountShown back on
		// shows the current counts.
		resultsText.gameObject.SetActive (isTotalCountShown);
		filterText.text = formattedFilterText;
	}

	private string GetFormattedFilters () {
		if (!isFilterActive) {
			return null;
		}

		string formattedText = string.Format (LevelStatusFormat, filterMin, ColorUtility.ToHtmlStringRGB (LevelRange.GetLevelColor (filterMin)), filterMax, ColorUtility.ToHtmlStringRGB (LevelRange.GetLevelColor (filterMax)));

		return formattedText;
	}

	private string GetFormattedCount (int count) {
		return count.ToString ("##,0", CultureInfo.InvariantCulture);
	}
}
