using System;
using System.Collections.Generic;

public class MusicScoreTimeSection
{
    public readonly string SectionId;
    public readonly int FirstMeasureIndex;
    public int LastMeasureIndex { get; private set; }

    public MusicScoreTimeSection(string sessionId, int firstMeasureIndex, int lastMeasureIndex)
    {
        this.SectionId = sessionId;
        this.FirstMeasureIndex = firstMeasureIndex;
        this.LastMeasureIndex = lastMeasureIndex;
    }

    /// <summary>
    /// timeSectionsMapping holds one entry per measure, indexing into timeSectionsList.
    /// Out-of-range indices and blank names do not start a new section; they extend the current
    /// one.
    /// </summary>
    public static List<MusicScoreTimeSection> GetSections(IList<string> timeSectionsList, int[] timeSectionsMapping)
    {
        List<MusicScoreTimeSection> output = new List<MusicScoreTimeSection>();

        MusicScoreTimeSection current = null;

        int count = timeSectionsMapping.Length;
        for (int measureIndex = 0; measureIndex < count; measureIndex++)
        {
            int timeSectionsListIndex = timeSectionsMapping[measureIndex];

            if (timeSectionsListIndex < 0 || timeSectionsListIndex >= timeSectionsList.Count)
            {
                // This skips even extending the current section, so an invalid trailing measure is
                // left out of LastMeasureIndex.
                continue;
            }
            string timeSectionName = timeSectionsList[timeSectionsListIndex];

            if (timeSectionName != null && !string.IsNullOrEmpty(timeSectionName.Trim()))
            {
                MusicScoreTimeSection section = new MusicScoreTimeSection(timeSectionName, measureIndex, measureIndex);
                current = section;
                output.Add(section);
            }

            // Measures that come before the first named section belong to no section.
            if (current != null)
            {
                current.LastMeasureIndex = measureIndex;
            }
        }

        if (output.Count == 0) // no time sections found pedagocically specified in the sheet
        {
            // Fallback when nothing is named. With an empty mapping this becomes the range 0 to
            // -1.
            MusicScoreTimeSection section = new MusicScoreTimeSection("Full song", 0, count - 1);
            output.Add(section);

        }

        return output;
    }
}
