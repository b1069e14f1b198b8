/*
 * Holds one exercise event: its type, time range, per-string frets, fingers, actions, note
 * durations and optional bend expressions, plus a link to the score notes it came from. It exposes
 * the fret and action arrays through the IFrets and IActions indexers, so the FretsAndActions
 * helpers work on it directly, and ClassifyExerciseEventType derives the event type from those
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MusicRepresentations;
using Drasaren.WelEvaluator;
using Expression = ExerciseEvent.Expression;

internal abstract class ExerciseEventBase : IFretsAndActions
{
    public ExerciseEventType type;
    public TimeRange time;
    public Expression[] expressions;
    public TimeSpan[] durationsPerNote = new TimeSpan[6];
    /// <summary>
    /// Arrays are indexed by string; a fret of -1 leaves that string without pitch.
    /// </summary>
    public sbyte[] frets = new sbyte[6] {-1, -1, -1, -1, -1, -1};
    public sbyte[] fingers = new sbyte[6] {-1, -1, -1, -1, -1, -1};
    public ActionType[] actions = new ActionType[6];
    public string Name = string.Empty;

    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<ExerciseAnnotation> annotations;

    public List<ExerciseAnnotation> Annotations
    {
        get { return annotations; }
        set { annotations = value; }
    }

    public ScoreData ScoreReference;

    /// <summary>
    /// None indicates no strumming targeted.
    /// </summary>
    public StrumDirection? ChordStrumDirection;

    protected ExerciseEventBase(ScoreData scoreData)
    {
        ScoreReference = scoreData;
    }

    /// <summary>
    /// A copy of another event, its score reference shared; its arrays copied, or shared when
    /// copyArrays is false.
    /// </summary>
    protected ExerciseEventBase(ExerciseEventBase source, bool copyArrays = true)
    {
        type = source.type;
        time = source.time;
        expressions = source.expressions == null || !copyArrays ? source.expressions : (Expression[])source.expressions.Clone();
        durationsPerNote = copyArrays ? (TimeSpan[])source.durationsPerNote.Clone() : source.durationsPerNote;
        frets = copyArrays ? (sbyte[])source.frets.Clone() : source.frets;
        fingers = copyArrays ? (sbyte[])source.fingers.Clone() : source.fingers;
        actions = copyArrays ? (ActionType[])source.actions.Clone() : source.actions;
        Name = source.Name;
        // The annotation list is always a new list holding the same items, even when copyArrays is
        // false, so adding or removing annotations on the copy leaves the source's list unchanged.
        annotations = source.annotations == null ? null : new List<ExerciseAnnotation>(source.annotations);
        ScoreReference = source.ScoreReference;
        ChordStrumDirection = source.ChordStrumDirection;
    }

    internal class ScoreData
    {
        public readonly ReadOnlyCollection<MusicScore.Note> Notes;
        public readonly ReadOnlyCollection<MusicScore.Note> TiedNotes;
        public readonly ReadOnlyCollection<MusicScore.Note> AllNotes;

        public ScoreData(List<MusicScore.Note> notes, List<MusicScore.Note> tiedNotes)
        {
            // AsReadOnly wraps the given lists rather than copying them, so later changes to those
            // lists show through Notes and TiedNotes, while AllNotes is a separate list built once
            // from Notes followed by TiedNotes.
            Notes = notes.AsReadOnly();
            TiedNotes = tiedNotes.AsReadOnly();
            AllNotes = Notes.Concat(TiedNotes).ToList().AsReadOnly();
        }
    }

    ActionType IActions.this[int i] => actions[i];
    int IActions.Length => actions.Length;

    sbyte IFrets.this[int i] => frets[i];
    int IFrets.Length => frets.Length;

    public int StringCount => frets.Length;

    internal ExerciseEventType ClassifyExerciseEventType()
    {
        // Counts strings with a fret other than -1 and an action that produces pitch; zero gives
        // percussive and more than one gives chord.
        var pitchedStringCount = this.GetPitchedStringCount();

        if(pitchedStringCount == 0)
            return ExerciseEventType.percussive;

        // A single pitched string becomes singleNoteWithBend when a bend expression sits at the
        // index of a pitched string; bends on silent strings are ignored.
        if(pitchedStringCount == 1)
            return expressions != null && expressions.Select((e, i) => new {expression=e, indexInPitch=i})
                                                                .Any(_ => _.expression.Type.IsBend() && this.StringHasPitch(_.indexInPitch))
                                                        ? ExerciseEventType.singleNoteWithBend 
                                                        : ExerciseEventType.singleNote;

        if(pitchedStringCount > 1)
            return ExerciseEventType.chord;

        throw new InvalidOperationException("negative number of pitched string!");
    }

    public ExerciseEvent WithName(ExerciseEvent existingName) => new ExerciseEvent(this, existingName, false);
}
