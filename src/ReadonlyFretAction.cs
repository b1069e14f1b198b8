/*
 * Holds read-only fret, finger and action data for one chord, built either from an exercise event
 * or from raw arrays wrapped with ToReadonlyArray. Values are exposed per string index through the
 * explicit IFrets and IActions indexers. StringCount and IFrets.Length come from the fret array,
 * IActions.Length from the action array, and finger data is reachable only through the public
 * field.
 */
using Zenject;


public class ReadonlyFretAction : IFretsAndActions
{
    public readonly ReadonlyArray<sbyte> Frets;
    public readonly ReadonlyArray<sbyte> Fingers;
    public readonly ReadonlyArray<ActionType> Actions;


    /// <summary>
    /// Constructor based on exercise event
    /// </summary>
    public ReadonlyFretAction(ExerciseEvent exerciseEvent)
    {
        ChordName = exerciseEvent.Name;
        Frets = exerciseEvent.Frets;
        Fingers = exerciseEvent.Fingers;
        Actions = exerciseEvent.Actions;
    }

    public ReadonlyFretAction(sbyte[] frets, sbyte[] fingers, ActionType[] actions, string name)
    {
        ChordName = name;
        Frets = frets.ToReadonlyArray();
        Fingers = fingers.ToReadonlyArray();
        Actions = actions.ToReadonlyArray();
    }

    public string ChordName { get; private set; }

    sbyte IFrets.this[int stringIndex] { get { return Frets[stringIndex]; } }
    int IFrets.Length { get { return Frets.Length; } }

    public int StringCount { get { return Frets.Length; } }

    ActionType IActions.this[int stringIndex] { get { return Actions[stringIndex]; } }
    int IActions.Length { get { return Actions.Length; } }

}
