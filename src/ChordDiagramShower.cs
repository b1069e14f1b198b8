/// <summary>
/// The page that shows the diagrams of the song's chords (opened when practice mode starts, closed
/// when it ends). An exercise event gets a diagram when it is displayed as a chord: a named chord
/// event on more than one pitched string.
/// </summary>
public class ChordDiagramShower : SimpleMenuPage<ChordDiagramShower>
{
    public static bool IsEventValidForChordDiagram(ExerciseEvent exerciseEvent)
    {
        return exerciseEvent.ShouldDisplayAsChord();
    }
}
