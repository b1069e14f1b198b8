/*
 * Holds a chord's frets, fingers and per-string actions as read-only arrays. They are built either
 * from an exercise event or from raw arrays, and frets and actions are exposed through the IFrets
 * and IActions indexers.
 */
using MusicRepresentations;

public class ChordFretsAndActions : IFretsAndActions
{
	public readonly ReadonlyArray<sbyte> Frets;
	public readonly ReadonlyArray<sbyte> Fingers;
	public readonly ReadonlyArray<ActionType> Actions;

	public ChordFretsAndActions(ExerciseEvent exerciseEvent)
	{
		ChordName = exerciseEvent.Name;
		Frets = exerciseEvent.Frets;
		Fingers = exerciseEvent.Fingers;
		Actions = exerciseEvent.Actions;
	}

	public ChordFretsAndActions(sbyte[] frets, sbyte[] fingers, ActionType[] actions, string chordName)
	{
		ChordName = chordName;
		Frets = frets.ToReadonlyArray();
		Fingers = fingers.ToReadonlyArray();
		Actions = actions.ToReadonlyArray();
	}

	public string ChordName { get; private set; }

	sbyte IFrets.this[int index] => Frets[index];
	int IFrets.Length => Frets.Length;

	/// <summary>
	/// String count comes from Frets alone; the lengths of Fingers and Actions are not checked
	/// against it.
	/// </summary>
	public int StringCount => Frets.Length;

	ActionType IActions.this[int index] => Actions[index];
	int IActions.Length => Actions.Length;
}
