/*
 * Loads a hand-built MusicXML guitar score as song data and checks the chord list and the
 * open-string notes that the song page reads from it.
 */
using System.Linq;
using System.Text;
using Xunit;

public class ChordListTests
{
    /// <summary>
    /// One quarter note with its string and fret; with chord set it gets MusicXML's &lt;chord/&gt;,
    /// so it sounds together with the note before it.
    /// </summary>
    static string Note(string step, int octave, int stringNumber, int fret, bool chord) =>
        $"<note>{(chord ? "<chord/>" : "")}<pitch><step>{step}</step><octave>{octave}</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>" +
        $"<notations><technical><string>{stringNumber}</string><fret>{fret}</fret></technical></notations></note>";

    static string Harmony(string root, string kind) =>
        $"<harmony><root><root-step>{root}</root-step></root><kind>{kind}</kind></harmony>";

    static string AMinor => Harmony("A", "minor") + Note("A", 2, 5, 0, false) + Note("E", 3, 4, 2, true) + Note("A", 3, 3, 2, true);

    // The song page's chord list: each named chord of the exercise part once, with the frets where it
    // is first played, and the open strings of the track for the diagram's sounds.
    [Fact]
    public void SongChordsAreTheNamedChordsOfItsScoreOnce()
    {
        // The score plays Am, C, Am again, then a rest, so the list must not show the repeated Am
        // twice.
        string xml = TestScores.TabMeasureHead + AMinor
            + Harmony("C", "major") + Note("C", 3, 5, 3, false) + Note("E", 3, 4, 2, true) + Note("C", 4, 2, 1, true)
            + AMinor
            + "<note><rest/><duration>1</duration><voice>1</voice><type>quarter</type></note>\n    </measure>\n  </part>\n</score-partwise>";
        var songData = SongDataCache.FromMusicXml(new Song("song", false), Encoding.UTF8.GetBytes(xml));

        var chords = SongDataUtility.GetChords(songData);

        Assert.Equal(new[] { "Am", "C" }, chords.Select(c => c.ChordName));
        // Frets run from string 1 to string 5, with -1 for a string the chord leaves out: Am plays
        // strings 3 and 4 at fret 2 and string 5 open, giving -1, -1, 2, 2, 0.
        Assert.Equal(new sbyte[] { -1, -1, 2, 2, 0 }, chords[0].Frets.ToArray());
        Assert.Equal(new sbyte[] { -1, 1, -1, 2, 3 }, chords[1].Frets.ToArray());
        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, SongDataUtility.GetTuningNotes(songData));
    }
}
