namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Ids of guitar difficulty features; biasTerm is the constant weight.
    /// </summary>
    public enum guitarFeaturesIds
    {
        biasTerm,
        noteSequenceIsNew,
        noteDIByFret,
        noteDIByFretDiff,
        // as number of strings pressed at once (so 2=power chord, 4=open chord and 6=far barree)
        chordPressedStringCount,
        chordIsNew,
        // as min abs. fret distance for each note
        chordDIByFretDiff,
        bend
    }
}
