using System.Linq;

namespace Drasaren.WelEvaluator
{
    ///<summary>
    /// Chord Types (noteType) that indicate played note type.
    ///
    /// From our perspective, going backwards(timewise) a stream of audio,
    /// so the timeflow is from right to left.
    ///
    /// When the detector is classified as not-played we call no-note (rest).
    ///
    /// Upon noting a single onset we predict a note of a specific (midi) value -> single-note (string).
    ///
    /// When 'note' (midi-predicted-note-value)/transient is sustained  -> STILL A NOTE!
    ///
    /// When an other midi-note predicted-value (onset) is detected while another note is still sustaining -> chord.
    ///
    /// If one of the notes ends and there is a short period when the other keeps sustaining before cessation -> resolves into note.
    ///
    /// If both notes (whatsoever perfectly aligned in onset) end and there is higher frequency energy in the end of the signal -> octave.
    /// </summary>
    public enum ChordType
    {
        /// <summary>
        /// Values are implicit after addTwo = 2, so inserting a member shifts minor and every later
        /// value, and chordTypeCount must stay last. The value 1 is unused.
        /// </summary>
        unknown = -1, // only used as a return value for indicating undefined chord

        none,

        addTwo = 2, // added Two

        minor,
        major,
        susFour,
        diminished,

        power,
        augmented,
        sixth,
        seventh,
        majSeventh,

        octave,
        singleNote,

        interval,

        sevenAddEleventh,

        chordTypeCount
    }
}
