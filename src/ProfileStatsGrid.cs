/*
 * Builds a grid of stat boxes from an instrument's formatted stats, with boxesPerRow boxes in each
 * row. Rows from any earlier call are destroyed first. Each requested stat type then gets a box
 * with a readable label, either in the current row or in a new one. A short final row is padded in
 * quarter widths of the given canvas group so its boxes line up, and the fader then shows the
 * grid.
 */
using System.Collections.Generic;
using System.Linq; // Needed for ToList
using UnityEngine;

public class ProfileStatsGrid: MonoBehaviour
{
    public Fader StatsGrid; // Needed for animations 
    public ProfileStatsRow StatsRowPrefab;
    private readonly List<ProfileStatsRow> rows = new List<ProfileStatsRow>();

    public void Initialize(ProfileStats.InstrumentStats stats, CanvasGroup canvasGroup, int boxesPerRow = 4, List<ProfileStats.StatType> statTypes = null)
    {
        // Guarantee old data is removed
        Clear();

        ProfileStatsRow currentRow = null;
        var boxCounter = 0;

        if (statTypes == null)
        {
            // With no explicit list, every formatted stat is shown, in the order the keys
            // enumerate.
            statTypes = stats.FormattedStats.Keys.ToList();
        }

        foreach (var type in statTypes)
        {
            var value = stats.FormattedStats[type];

            // New row after every boxesPerRow boxes
            if (boxCounter % boxesPerRow == 0)
            {
                currentRow = StatsGrid.gameObject.InstantiateAndPrepare(StatsRowPrefab);
                rows.Add(currentRow);
            }

            // Populate the statbox
            var statBox = currentRow.AddBox();
            switch (type)
            {
                case ProfileStats.StatType.PlayTime:
                    statBox.Populate(value, "Playtime");
                    break;
                case ProfileStats.StatType.PracticeTime:
                    statBox.Populate(value, "Practice time");
                    break;
                case ProfileStats.StatType.NotesAndChordsSuccessfullyPlayed:
                    statBox.Populate(value, "Notes & chords played");
                    break;
                case ProfileStats.StatType.TotalPlayTime:
                    statBox.Populate(value, "Total playtime");
                    break;
                default:
                    // Types with no label show their enum name in brackets.
                    statBox.Populate(value, "[" + type + "]");
                    break;
            }

            boxCounter++;
        }

        // if the final row is not full after looping, pad the empty area
        if (boxCounter > 0 && boxCounter % boxesPerRow != 0)
        {
            var layoutgroup = currentRow.LayoutGroup;
            // A quarter of the canvas width counts as one box slot, so the padding cases below
            // assume four boxes per row.
            var wallwidth = (int)canvasGroup.GetComponent<RectTransform>().rect.width * 0.25f;
            // Example: 6 boxes at 4 per row leave 2 in the last row, which get one slot of padding
            // on each side and a visible left border on the first box.
            switch (boxCounter % boxesPerRow)
            {
                case 1:
                    layoutgroup.padding.right = (int)(3 * wallwidth);
                    break;
                case 2:
                    layoutgroup.padding.left = (int)wallwidth;
                    layoutgroup.padding.right = (int)wallwidth;
                    currentRow.ActivateFirstBoxLeftBorder();
                    break;
                case 3:
                    layoutgroup.padding.right = (int)wallwidth;
                    break;
            }
        }

        // Show all stats
        StatsGrid.Show();
    }

    // Destroys the old stats collection from scene
    private void Clear()
    {
        foreach (var row in rows)
        {
            Destroy(row.gameObject);
        }

        rows.Clear();
    }
}
