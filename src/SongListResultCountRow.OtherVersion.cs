/*
 * Shows a summary line of how many songs, YouTube hits and collections a search found, plus an
 * optional colored level-range line. Every count or flag setter stores its value and immediately
 * calls UpdateText. UpdateText rebuilds both labels from all the stored fields, so values may be
 * set in any order.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class SongListResultCountRow : MonoBehaviour
{
    /// <summary>
    /// Placeholders 0 and 2 take the min and max level. Placeholders 1 and 3 take six-digit hex
    /// colors from ColorUtility.ToHtmlStringRGB, which carry no leading '#'.
    /// </summary>
    private const string LevelStatusFormat =
        "Level <color=#{1}>{0}</color> – <color=#{3}>{2}</color>";

    [SerializeField]
    private Text resultsText;
    [SerializeField]
    private Text filterText;

    private int songCount;
    private int videoCount;
    private int collectionCount;
    private bool isFilterActive;
    private bool isTotalCountShown = true;

    private int filterMin;
    private int filterMax;

    /// <summary>
    /// The number of songs in the list.
    /// </summary>
    public int SongCount
    {
        get => songCount;
        set
        {
            songCount = value;
            UpdateText();
        }
    }

    /// <summary>
    /// The amount of YouTube videos found.
    /// </summary>
    public int VideoCount
    {
        get => videoCount;
        set
        {
            videoCount = value;
            UpdateText();
        }
    }

    /// <summary>
    /// The amount of collections found.
    /// </summary>
    public int CollectionCount
    {
        get => collectionCount;
        set
        {
            collectionCount = value;
            UpdateText();
        }
    }

    /// <summary>
    /// Whether or not the total count text is shown.
    /// </summary>
    public bool IsTotalCountShown
    {
        get => isTotalCountShown;
        set
        {
            isTotalCountShown = value;
            UpdateText();
        }
    }

    /// <summary>
    /// Whether or not the filter is active.
    /// </summary>
    public bool IsFilterActive
    {
        get => isFilterActive;
        set
        {
            isFilterActive = value;
            UpdateText();
        }
    }

    /// <summary>
    /// Stores the range before setting IsFilterActive, so the redraw that setter triggers already
    /// uses the new bounds.
    /// </summary>
    public void SetFilter(int min, int max)
    {
        filterMin = min;
        filterMax = max;
        IsFilterActive = true;
    }

    /// <summary>
    /// Writes the field directly, so no redraw happens and the labels keep whatever they showed
    /// until the next setter call.
    /// </summary>
    private void Start()
    {
        isFilterActive = false;
    }

    private void UpdateText()
    {
        // Results
        string resultsStr = "Found ";

        // Joins only nonzero counts: 5 songs, 3 videos and 2 collections give "Found 5 songs, 3
        // hits on YouTube and 2 collections"; with no collections it is "Found 5 songs and 3 hits
        // on YouTube".
        if (collectionCount == 0 && songCount == 0 && videoCount == 0)
            resultsStr += "no results";
        else
        {
            if (songCount > 0)
                resultsStr += GetFormattedCount(songCount) + " songs";

            if (videoCount > 0)
            {
                if (songCount > 0)
                {
                    if (collectionCount == 0)
                        resultsStr += " and ";
                    else
                        resultsStr += ", ";
                }

                resultsStr += GetFormattedCount(videoCount) + " hits on YouTube";
            }

            if (collectionCount > 0)
            {
                if (songCount > 0 || videoCount > 0)
                    resultsStr += " and ";

                resultsStr += GetFormattedCount(collectionCount) + " collections";
            }
        }

        // Filters
        string filterStr;
        if (isFilterActive)
            filterStr = GetFormattedFilters();
        else
            filterStr = string.Empty;

        // Update
        resultsText.text = resultsStr;
        // Only the results label is shown or hidden here; the filter label is only ever
        // deactivated, for drums, and this method never reactivates it.
        resultsText.gameObject.SetActive(isTotalCountShown);

        filterText.text = filterStr;
        if (ProfileManager.CurrentInstrument == Instrument.Drums)
            filterText.gameObject.SetActive(false);
    }

    private string GetFormattedFilters()
    {
        // Returns null only when the filter is off and the instrument is not drums; UpdateText
        // calls this only while the filter is active.
        if (!isFilterActive && ProfileManager.CurrentInstrument != Instrument.Drums) return null;

        string filterStr = string.Format
        (
            LevelStatusFormat,
            filterMin, ColorUtility.ToHtmlStringRGB(LevelRange.GetLevelColor(filterMin)),
            filterMax, ColorUtility.ToHtmlStringRGB(LevelRange.GetLevelColor(filterMax))
        );

        return filterStr;
    }

    private string GetFormattedCount(int count)
    {
        // Counts above 1000 are capped: 1200 becomes "1,000+", while exactly 1000 prints "1,000"
        // with no plus.
        if (count > 1000)
            return 1000.ToString("##,0", CultureInfo.InvariantCulture) + "+";
        else
            return count.ToString("##,0", CultureInfo.InvariantCulture);
    }
}
