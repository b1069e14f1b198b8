using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;

// The Guitar Pro mixdown behind a random-mixdown exercise: sections in play order, each from its chosen track.
public class MixdownTests
{
    static MeasureTrackPair Pair(int measure, int track)
    {
        return new MeasureTrackPair { MeasureIndex = measure, TrackIndex = track, Beats = new List<Beat> { new Beat() } };
    }

    // Job: "Intro" (measure 0, then measure 1 played twice) from track 1 and "Verse" (measure 2) from track 0
    // become one track of four measures, already in play order.
    [Fact]
    public void MixdownPlaysEachSectionFromItsChosenTrack()
    {
        var file = new GpFile();
        file.Body.Tracks = new[] { new Track { Name = "Lead" }, new Track { Name = "Rhythm" } };
        file.Body.Measures = new[]
        {
            new Measure { PresenceMarker = new Marker { Name = "Intro" } },
            new Measure { BeginRepeat = true, NumberOfRepetitions = 1 },
            new Measure { PresenceMarker = new Marker { Name = "Verse" } },
        };
        file.Body.MeasureTrackPairs = Enumerable.Range(0, 3).SelectMany(m => new[] { Pair(m, 0), Pair(m, 1) }).ToArray();
        var sections = file.CreateTimeSections();
        Assert.Equal(new[] { 0, 1, 1, 2 }, file.RolledOutMeasureIndices());

        GpFile mixdown = MusicScoreTimeSection.MixdownTracksFromSections(file, sections, new List<int> { 1, 0 });

        Assert.Equal("Rhythm", mixdown.Body.Tracks.Single().Name);
        Assert.Equal(new[] { 0, 1, 2, 3 }, mixdown.RolledOutMeasureIndices());
        Assert.Equal(new[]
        {
            GuitarProFileTool.GetBeatsFromMeasure(file.Body, 1, 0),
            GuitarProFileTool.GetBeatsFromMeasure(file.Body, 1, 1),
            GuitarProFileTool.GetBeatsFromMeasure(file.Body, 1, 1),
            GuitarProFileTool.GetBeatsFromMeasure(file.Body, 0, 2),
        }, mixdown.Body.MeasureTrackPairs.Select(pair => pair.Beats));
        Assert.Equal(new[] { "Intro", "Verse" }, mixdown.CreateTimeSections().Select(section => section.SectionId));
    }

    // Job: the skill test's random pick of a track for each of three sections. The track header at slot 0
    // is the track whose beats the first section plays there (the header holds for the whole score).
    [Fact]
    public void RandomizedScoreKeepsTheFirstSectionsTrackHeaderAtSlotZero()
    {
        for (int run = 0; run < 20; run++)
        {
            var file = new GpFile();
            var tracks = new[] { new Track { Name = "Lead" }, new Track { Name = "Rhythm" } };
            file.Body.Tracks = tracks.ToArray();
            file.Body.Measures = new[] { "A", "B", "C" }.Select(name => new Measure { PresenceMarker = new Marker { Name = name } }).ToArray();
            file.Body.MeasureTrackPairs = Enumerable.Range(0, 3).SelectMany(m => new[] { Pair(m, 0), Pair(m, 1) }).ToArray();
            var lead = file.Body.MeasureTrackPairs[0].Beats;

            MusicRepresentations.ScoreRandomizer.RandomizeGpFile(file);

            Assert.Same(file.Body.MeasureTrackPairs[0].Beats == lead ? tracks[0] : tracks[1], file.Body.Tracks[0]);
        }
    }

    // Job: the skill test's random pick of a track for "Intro" (measure 0, then measure 1 played twice) and
    // "Verse" (measure 2): the sections count measures as played, the file holds each measure once, so
    // both of the Intro's measures play the Intro's track.
    [Fact]
    public void RandomizedScoreWithARepeatSwapsEachWrittenMeasureOnce()
    {
        for (int run = 0; run < 20; run++)
        {
            var file = new GpFile();
            file.Body.Tracks = new[] { new Track { Name = "Lead" }, new Track { Name = "Rhythm" } };
            file.Body.Measures = new[]
            {
                new Measure { PresenceMarker = new Marker { Name = "Intro" } },
                new Measure { BeginRepeat = true, NumberOfRepetitions = 1 },
                new Measure { PresenceMarker = new Marker { Name = "Verse" } },
            };
            file.Body.MeasureTrackPairs = Enumerable.Range(0, 3).SelectMany(m => new[] { Pair(m, 0), Pair(m, 1) }).ToArray();
            var lead = file.Body.MeasureTrackPairs.Select(pair => pair.Beats).ToArray();

            MusicRepresentations.ScoreRandomizer.RandomizeGpFile(file);

            Assert.Equal(file.Body.MeasureTrackPairs[0].Beats == lead[0], file.Body.MeasureTrackPairs[2].Beats == lead[2]);
        }
    }
}
