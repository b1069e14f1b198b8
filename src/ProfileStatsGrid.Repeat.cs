/*
 * Builds a grid of stat boxes, one per formatted stat, by filling rows of boxesPerRow boxes
 * through ProfileStatsRow and then padding the last, partial row. Each Initialize call destroys
 * the rows from the previous call before building new ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProfileStatsGrid : MonoBehaviour
{
    public Fader StatsGrid;
    public ProfileStatsRow StatsRowPrefab;

    private readonly List<ProfileStatsRow> rows = new List<ProfileStatsRow>();

    public void Initialize(UserStats.Stats stats, CanvasGroup canvasGroup, int boxesPerRow = 4, List<UserStats.StatKey> ordering = null)
    {
        Clear();

        ProfileStatsRow row = null;
        var numBoxes = 0;

        // Without an explicit ordering, the boxes follow the dictionary's key enumeration. Any key
        // given in ordering must exist in FormattedStats, or the lookup throws.
        if (ordering == null)
        {
            ordering = stats.FormattedStats.Keys.ToList();
        }

        foreach (var key in ordering)
        {
            var value = stats.FormattedStats[key];

            //Add a new row
            if (numBoxes % boxesPerRow == 0)
            {
                // A new row starts at box 0, at boxesPerRow, at twice that and so on. row stays
                // null until the first one, and boxesPerRow must be positive for the modulo to
                // work.
                row = StatsGrid.InstantiateAndPrepare<ProfileStatsRow>(StatsRowPrefab, false);
                rows.Add(row);
            }
            
            var newBox = row.AddBox();
            // Legacy key names for titles
            switch (key)
            {
                case UserStats.StatKey.PlayTime:
                    newBox.Populate(value, "Playtime");
                    break;
                case UserStats.StatKey.PracticeTime:
                    newBox.Populate(value, "Practice time");
                    break;
                case UserStats.StatKey.NotesAndChordsSuccessfullyPlayed:
                    if (OpenWater.LegacyCurrentInstrument == Instrument.Voice)
                    {
                        newBox.Populate(value, "Notes performed");
                    }
                    else
                    {
                        newBox.Populate(value, "Notes & chords played");
                    }
                    break;
                case UserStats.StatKey.TotalPlayTime:
                    newBox.Populate(value, "Total playtime");
                    break;
                default:
                    newBox.Populate(value, $"[{key}]");
                    break;
            }

            numBoxes++;
        }

        //Left/right alignment
        if (numBoxes > 0 && numBoxes % boxesPerRow != 0)
        {
            var layout = row.LayoutGroup;
            // The (int) cast truncates the width before the quarter is taken: a group 803.6 wide
            // gives 803 * 0.25 = 200.75 per box, and each case below casts that to 200.
            var paddingPerBox = (int) canvasGroup.GetComponent<RectTransform>().rect.width * 0.25f;
            // Remainder 1 pads three box widths on the right, 2 pads one on each side, and 3 pads
            // one on the right. Larger remainders, from boxesPerRow above four, get no padding.
            switch (numBoxes % boxesPerRow)
            {
                case 1:
                    layout.padding.right = (int) (3 * paddingPerBox);
                    break;
                case 2:
                    layout.padding.left = (int) paddingPerBox;
                    layout.padding.right = (int) paddingPerBox;
                    row.ActivateFirstBoxLeftBorder();
                    break;
                case 3:
                    layout.padding.right = (int) paddingPerBox;
                    break;
            }
        }

        StatsGrid.Show();
        
    }

    private void Clear()
    {
        foreach (var row in rows)
        {
            Destroy(row.gameObject);
        }

        rows.Clear();
    }
}
