/*
 * Compresses a part's measures into repeating patterns. Measures are first packed into rows until
 * ChordChartMenuPage.IsRowComplete reports a row full, so only the last row can end before it is
 * complete. The rows are then scanned greedily: at each row, blocks of one to four rows are tried,
 * and the block whose back-to-back repeats hide the most rows is emitted with its repeat count.
 * The scan then skips past every repeat. Empty input yields no patterns.
 */
using System.Collections.Generic;
using System.Linq;
using static ChordChart;

public static class PatternFinder
{
    public const int MaxLinesPerPattern = 4;

    public static List<PatternData> FindPatterns(List<MeasureData> measures)
    {
        // First, group measures into rows
        List<List<MeasureData>> rows = new List<List<MeasureData>>();

        int measureIndex = 0;

        while (measureIndex < measures.Count)
        {
            List<MeasureData> row = new List<MeasureData>();

            while (!ChordChartMenuPage.IsRowComplete(row) && measureIndex < measures.Count)
            {
                row.Add(measures[measureIndex]);

                measureIndex++;
            }

            rows.Add(row);
        }

        // Now, for each possible pattern, find the longest sequence of rows it can serialize.
        List<PatternData> patterns = new List<PatternData>();
        int rowIndex = 0;

        while (rowIndex < rows.Count)
        {
            List<List<MeasureData>> bestRows = null;
            int bestRepetitions = 0, bestSavedRows = 0;

            for (int lineCount = 1; lineCount <= PatternFinder.MaxLinesPerPattern && rowIndex + lineCount <= rows.Count; lineCount++)
            {
                var candidateRows = rows.GetRange(rowIndex, lineCount);
                int repetitions = CountRepetitions(candidateRows, rows, rowIndex);
                // Each repeat after the first saves that many rows. For rows A B A B A B, AB
                // repeats three times and saves 2*(3-1)=4, while A alone saves 0. The strict >
                // keeps the shorter block on ties. repetitions is at least 1, because a block
                // always matches itself.
                int savedRows = candidateRows.Count * (repetitions - 1);

                if (bestRows == null || savedRows > bestSavedRows)
                {
                    bestRows = candidateRows;
                    bestRepetitions = repetitions;
                    bestSavedRows = savedRows;
                }
            }

            patterns.Add(new PatternData(bestRows.SelectMany(i => i).ToArray(), bestRepetitions));

            // In the A B A B A B case, AB times 3 from row 0 moves the scan to row 6.
            rowIndex += bestRows.Count * bestRepetitions;
        }

        return patterns;
    }

    private static int CountRepetitions(List<List<MeasureData>> patternRows, List<List<MeasureData>> allRows, int startIndex)
    {
        int repetitions = 0;
        int index = startIndex;

        while (RowsRepeatAt(patternRows, allRows, index))
        {
            index += patternRows.Count;
            repetitions++;
        }

        return repetitions;
    }

    private static bool RowsRepeatAt(List<List<MeasureData>> patternRows, List<List<MeasureData>> allRows, int index)
    {
        // Counting stops when fewer rows remain than the block holds, so a trailing partial copy
        // is not counted.
        if (index + patternRows.Count > allRows.Count) { return false; }

        for (int i = 0; i < patternRows.Count; i++)
        {
            if (!RowsEqual(patternRows[i], allRows[index + i])) { return false; }
        }

        return true;
    }

    private static bool RowsEqual(List<MeasureData> first, List<MeasureData> second)
    {
        if (first.Count != second.Count) { return false; }

        for (int i = 0; i < first.Count; i++)
        {
            if (!first[i].Equal(second[i])) { return false; }
        }

        return true;
    }
}
