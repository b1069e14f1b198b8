/*
 * Groups measures into display rows, then compresses runs of identical consecutive rows into
 * patterns that each carry a repeat count. FindPatterns fills each row until
 * ChordChartMenuPage.IsRowComplete reports it full. At every row position it tries blocks of one
 * to four rows and counts back-to-back repeats through CountRepeats, MatchesAt and RowsEqual. It
 * keeps the block that saves the most rows and then jumps past all of that block's repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ChordChart;

public static class ChordChartPatternFinder
{
    public const int MaxLinesPerPattern = 4;
    public static List<PatternData> FindPatterns(List<MeasureData> measures)
    {
        List<List<MeasureData>> rows = new List<List<MeasureData>>();
        int measureIndex = 0;
        while (measureIndex < measures.Count)
        {
            List<MeasureData> row = new List<MeasureData>();
            // When the measures run out, the final row can hold fewer measures than a complete
            // row.
            for (; !ChordChartMenuPage.IsRowComplete(row) && measureIndex < measures.Count; measureIndex++)
            {
                row.Add(measures[measureIndex]);
            }
            rows.Add(row);
        }
        List<PatternData> patterns = new List<PatternData>();
        int rowIndex = 0;
        while (rowIndex < rows.Count)
        {
            List<List<MeasureData>> bestRows = null;
            int repeats = 0;
            int bestSaving = 0;
            // A candidate block can't extend past the last row, so near the end fewer sizes are
            // tried.
            for (int i = 1; i <= 4 && rowIndex + i <= rows.Count; i++)
            {
                List<List<MeasureData>> candidate = rows.GetRange(rowIndex, i);
                // Counting starts at the candidate's own position, so it always matches itself at
                // least once and candidateRepeats is at least 1.
                int candidateRepeats = CountRepeats(candidate, rows, rowIndex);
                // Saving is the number of rows the repeats hide. A 2-row block seen 3 times saves
                // 2*(3-1)=4, and a block seen once saves 0. Only a strictly greater saving
                // replaces the best, so ties keep the shorter block.
                int saving = candidate.Count * (candidateRepeats - 1);
                if (bestRows == null || saving > bestSaving)
                {
                    bestRows = candidate;
                    repeats = candidateRepeats;
                    bestSaving = saving;
                }
            }
            patterns.Add(new PatternData((from patternRow in bestRows
                from measure in patternRow
                select measure ).ToArray<MeasureData>(), repeats));
            // repeats is at least 1 and bestRows is non-empty, so rowIndex always advances.
            rowIndex += bestRows.Count * repeats;
        }
        return patterns;
    }

    private static int CountRepeats(List<List<MeasureData>> pattern, List<List<MeasureData>> rows, int startIndex)
    {
        int count = 0;
        int index = startIndex;
        // MatchesAt fails once the block would run past the last row, which ends the count.
        while (MatchesAt(pattern, rows, index))
        {
            index += pattern.Count;
            count++;
        }
        return count;
    }

    private static bool MatchesAt(List<List<MeasureData>> pattern, List<List<MeasureData>> rows, int index)
    {
        if (index + pattern.Count > rows.Count)
        {
            return false;
        }
        for (int i = 0; i < pattern.Count; i++)
        {
            if (!RowsEqual(pattern[i], rows[index + i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool RowsEqual(List<MeasureData> first, List<MeasureData> second)
    {
        // A shorter trailing row never equals a full row.
        if (first.Count != second.Count)
        {
            return false;
        }
        for (int i = 0; i < first.Count; i++)
        {
            if (!first[i].Equal(second[i]))
            {
                return false;
            }
        }
        return true;
    }
}
