/*
 * Checks MIDI note naming: 60 is C, 61 is C# or D♭ when flats are asked for, and 71 is H by the
 * German convention.
 */
using Xunit;

public class MusicTheoryTests
{
    [Fact]
    public void MidiNoteNamesFollowConventionAndSpelling()
    {
        Assert.Equal("C", NoteNames.MidiNoteToNoteName(60));
        Assert.Equal("C#", NoteNames.MidiNoteToNoteName(61));
        Assert.Equal("D\u266D", NoteNames.MidiNoteToNoteName(61, sharp: false));
        Assert.Equal("H", NoteNames.MidiNoteToNoteName(71, convention: NoteNames.Convention.German));
    }
}
