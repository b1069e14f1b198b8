namespace MusicScore
{
    /// <summary>
    /// This is an interface that makes the condition less covered for the algorithm that need this.
    /// </summary>
    public interface IMusicMeasure
    {
        int GetTimeSignatureNumerator();

        int GetTimeSignatureDenominator();

        string GetRehearsalMark();
    }

    /// <summary>
    /// Alterate note head symbol.
    /// </summary>
    public enum NoteHead
    {
        Normal,
        /// <summary>
        /// X is the only head with a MusicXML string in the writer.
        /// </summary>
        X
    }

    public enum OctaveShiftAmount
    {
        /// <summary>
        /// One is an 8va shift and Two is a 15ma shift.
        /// </summary>
        One, Two
    }

    /// <summary>
    /// Type of octave shiftment.
    /// </summary>
    public enum OctaveShiftType
    {
        /// <summary>
        /// Stop ends a running shift and carries no direction.
        /// </summary>
        Up, Down, Stop
    }

    /// <summary>
    /// Special bend type.
    /// </summary>
    public enum SpecialBendTypeSpecifier
    {
        PreBend, Release
    }
}
