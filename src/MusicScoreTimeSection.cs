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

    /// <summary>
    /// The MusicXML score as one part played straight through: the measures of each section (plain
    /// measure indices, as Score.CreateTimeSections gives them) in play order, each section's
    /// measures taken from the part chosen for it (trackIndices, one a section), renumbered from 1.
    /// The source score is not changed (its document is copied). The part's name and instrument are
    /// those of the first section's part; a section taken from a part with other attributes (clef,
    /// divisions) keeps only those its own measures state.
    /// </summary>
    public static MusicScore.Score MixdownTracksFromSections(MusicScore.Score score, List<MusicScoreTimeSection> timeSections, List<int> trackIndices)
    {
        System.Xml.XmlDocument document = MusicScore.PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(score.GetXmlBytes());
        MusicXMLUtils.ScorePartwise copy;
        using (var reader = new System.Xml.XmlNodeReader(document))
        {
            copy = (MusicXMLUtils.ScorePartwise)new System.Xml.Serialization.XmlSerializer(typeof(MusicXMLUtils.ScorePartwise)).Deserialize(reader);
        }

        var measures = new List<MusicXMLUtils.Structure.ScorePartwisePartMeasure>();
        for (int sectionIndex = 0; sectionIndex < timeSections.Count; sectionIndex++)
        {
            MusicScoreTimeSection section = timeSections[sectionIndex];
            List<MusicXMLUtils.Structure.ScorePartwisePartMeasure> source = copy.Part[trackIndices[sectionIndex]].Measure;
            for (int measureIndex = section.FirstMeasureIndex; measureIndex <= section.LastMeasureIndex && measureIndex < source.Count; measureIndex++)
            {
                MusicXMLUtils.Structure.ScorePartwisePartMeasure measure = source[measureIndex];
                measure.Number = (measures.Count + 1).ToString();
                measures.Add(measure);
            }
        }

        var mixed = new MusicXMLUtils.Structure.ScorePartwisePart
        {
            Id = copy.Part[trackIndices.Count > 0 ? trackIndices[0] : 0].Id,
            Measure = measures
        };
        copy.Part = new[] { mixed };
        var partListItems = new List<object>();
        foreach (object item in copy.PartList.Items)
        {
            var scorePart = item as MusicXMLUtils.Structure.ScorePart;
            if (scorePart == null || scorePart.Id == mixed.Id)
            {
                partListItems.Add(item);
            }
        }
        copy.PartList.Items = partListItems.ToArray();
        return new MusicScore.Score(copy);
    }

    /// <summary>
    /// The Guitar Pro document as one track played straight through: the measures of each section
    /// (rolled-out measure indices, as CreateTimeSections gives them) in play order, each section's
    /// beats taken from the track chosen for it (trackIndices, one a section). The copied measures keep
    /// their time signature, key and marker but no repeat signs, and the header has no jump
    /// directions, since the measures are already in play order. The single track's settings (name,
    /// strings, capo) are those of the first section's track.
    /// </summary>
    public static PhoneGuitarTab.Tablature.GuitarPro.GpFile MixdownTracksFromSections(PhoneGuitarTab.Tablature.GuitarPro.GpFile file, List<MusicScoreTimeSection> timeSections, List<int> trackIndices)
    {
        int[] rolledOut = file.RolledOutMeasureIndices();
        var measures = new List<PhoneGuitarTab.Tablature.GuitarPro.Measure>();
        var pairs = new List<PhoneGuitarTab.Tablature.GuitarPro.MeasureTrackPair>();
        for (int sectionIndex = 0; sectionIndex < timeSections.Count; sectionIndex++)
        {
            MusicScoreTimeSection section = timeSections[sectionIndex];
            for (int measureIndex = section.FirstMeasureIndex; measureIndex <= section.LastMeasureIndex && measureIndex < rolledOut.Length; measureIndex++)
            {
                PhoneGuitarTab.Tablature.GuitarPro.Measure source = file.Body.Measures[rolledOut[measureIndex]];
                measures.Add(new PhoneGuitarTab.Tablature.GuitarPro.Measure
                {
                    Numerator = source.Numerator,
                    Denominator = source.Denominator,
                    PresenceMarker = source.PresenceMarker,
                    TonalityMeasure = source.TonalityMeasure,
                    IsMinorKey = source.IsMinorKey,
                    DoubleBar = source.DoubleBar
                });
                pairs.Add(new PhoneGuitarTab.Tablature.GuitarPro.MeasureTrackPair
                {
                    MeasureIndex = measures.Count - 1,
                    TrackIndex = 0,
                    Beats = GuitarProFileTool.GetBeatsFromMeasure(file.Body, trackIndices[sectionIndex], rolledOut[measureIndex])
                });
            }
        }

        var mixdown = new PhoneGuitarTab.Tablature.GuitarPro.GpFile();
        mixdown.Header.Version = file.Header.Version;
        mixdown.Header.MajorVersion = file.Header.MajorVersion;
        mixdown.Header.Tablature = file.Header.Tablature;
        mixdown.Header.Lyrics = file.Header.Lyrics;
        mixdown.Header.TripletFeel = file.Header.TripletFeel;
        mixdown.Header.AdditionalInfo.Tempo = file.Header.AdditionalInfo.Tempo;
        mixdown.Header.AdditionalInfo.MidiChannels = file.Header.AdditionalInfo.MidiChannels;
        mixdown.Header.AdditionalInfo.MeasuresNumber = measures.Count;
        mixdown.Header.AdditionalInfo.TracksNumber = 1;
        mixdown.Body.Tracks = new[] { file.Body.Tracks[trackIndices.Count > 0 ? trackIndices[0] : 0] };
        mixdown.Body.Measures = measures.ToArray();
        mixdown.Body.MeasureTrackPairs = pairs.ToArray();
        return mixdown;
    }
}
