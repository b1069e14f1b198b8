/*
 * Models one performable exercise event as a read-only record built from parsed source data
 * (ExerciseEventBase), plus links to its neighbours that chain the events into a doubly linked
 * list. The constructor resolves the event type, reads notes, region and Guitar Pro beat from the
 * score reference, and either clones or moves the source arrays. It then attaches itself after the
 * previous event and trims that event's end so the two do not overlap. Events are therefore built
 * one after another, each given the event before it. Queries walk these links to find the
 * enclosing chord area or to skip meta events, and a separate comparer treats events as equal when
 * their frets match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicRepresentations;
using MusicScore;
using Newtonsoft.Json;
using Drasaren.WelEvaluator;

/// Represents a performable event.
public class ExerciseEvent : IFretsAndActions, IClienDataHolder, ITimed, IIntrusiveLinkedListNode<ExerciseEvent>, IFrets, IActions
{
    #region - Member variables -

    // Constructors
    ////////////////////////////////////////////////////////////////////////////
    internal ExerciseEvent(ExerciseEventBase jsonObject, ExerciseEvent previousEvent, bool makeCopiesOfArrayReferences)
    {
        ClientData = new ClientDataContainer(true, 4);

        if (jsonObject.ScoreReference != null)
        {
            Notes       = jsonObject.ScoreReference.Notes;
            TiedNotes   = jsonObject.ScoreReference.TiedNotes;
            AllNotes    = jsonObject.ScoreReference.AllNotes;
            // The event's region is the first non-null region among its notes. With no notes, or
            // no note in a region, it stays null.
            ScoreRegion = Notes.Select(n => n.ScoreRegion).FirstOrDefault(s => s != null);
            // Only a GpScoreData reference yields a beat. For any other ScoreData the cast gives
            // null, and GpBeat stays null.
            GpBeat      = (jsonObject.ScoreReference as GpScoreData)?.Beat;
        }

        // When the source type is none, the type is worked out from the source by
        // ClassifyExerciseEventType. Any other value is used as is.
        if (jsonObject.type == ExerciseEventType.none)
            Type = jsonObject.ClassifyExerciseEventType();
        else
            Type = jsonObject.type;

        Time                = jsonObject.time;
        Name                = jsonObject.Name;
        // With no annotations at all this is false, and the null-conditional below also leaves
        // OnsetNotation null.
        IsAutoPauseEvent    = jsonObject.Annotations?.Any(el => el.IsAutoPauseAnnotation()) ?? false;
        OnsetNotation       = jsonObject.Annotations?.FirstOrDefault(annotation => annotation.HasOnsetAnnotation()).GetOnsetAnnotation();
        ChordStrumDirection = jsonObject.ChordStrumDirection;

        // With copies, the event gets its own clones. Otherwise each source field is passed by ref
        // to ReadonlyArray.Move, so that call may change the source object's fields.
        if (makeCopiesOfArrayReferences)
        {
            DurationsPerNote = ReadonlyArray.Clone(jsonObject.durationsPerNote);
            Frets            = ReadonlyArray.Clone(jsonObject.frets);
            Fingers          = ReadonlyArray.Clone(jsonObject.fingers);
            Actions          = ReadonlyArray.Clone(jsonObject.actions);

            // Expressions are optional. When the source has none, Expressions stays null in either
            // branch.
            if (jsonObject.expressions != null)
                Expressions = ReadonlyArray.Clone(jsonObject.expressions);
        }
        else
        {
            DurationsPerNote = ReadonlyArray.Move(ref jsonObject.durationsPerNote);
            Frets            = ReadonlyArray.Move(ref jsonObject.frets);
            Fingers          = ReadonlyArray.Move(ref jsonObject.fingers);
            Actions          = ReadonlyArray.Move(ref jsonObject.actions);

            if (jsonObject.expressions != null)
                Expressions = ReadonlyArray.Move(ref jsonObject.expressions);
        }

        Annotations = jsonObject.Annotations?.ToReadonlyArray();

        // Linking happens here, so the event passed as previousEvent must already exist. If it
        // runs past this onset, its end is pulled back to this start: previous 0s–2s with this
        // onset at 1.5s becomes 0s–1.5s. An earlier end is left unchanged.
        if (previousEvent != null)
        {
            previousEvent.NextEvent = this;
            PreviousEvent           = previousEvent;

            if (previousEvent.Time.End > Time.Start)
                previousEvent.Time = TimeRange.FromStartAndEnd(previousEvent.Time.Start, Time.Start);
        }
    }

    /// <summary>
    /// Sentinels of zero length, one hour before and after time zero, built without links and with
    /// default(bool), which takes the move branch. Their type is derived through
    /// ClassifyExerciseEventType, since the source type is left at its default.
    /// </summary>
    internal static readonly ExerciseEvent StartSentinel = new ExerciseEvent(new ExerciseEventNonFrets() {time = TimeRange.FromStartAndDuration(TimeSpan.FromHours(-1), TimeSpan.Zero)}, null, default(bool));
    internal static readonly ExerciseEvent EndSentinel = new ExerciseEvent(new ExerciseEventNonFrets() {time = TimeRange.FromStartAndDuration(TimeSpan.FromHours(+1), TimeSpan.Zero)}, null, default(bool));

	// IFretsAndActions
    ////////////////////////////////////////////////////////////////////////////

	ActionType IActions.this[int iString] => Actions[iString];

	int IActions.Length => Actions.Length;

	// IFrets
	////////////////////////////////////////////////////////////////////////////

	sbyte IFrets.this[int iString] => Frets[iString];

	int IFrets.Length => Frets.Length;

	/// <summary>
	/// Frets holds one entry per string, so its length is the string count.
	/// </summary>
	public int StringCount => Frets.Length;

	/// from 'time.Start'
    public TimeSpan Onset => Time.Start;
    /// <summary>
    /// The private setter lets the constructor of the next event shorten this range.
    /// </summary>
    public virtual TimeRange Time { get; private set; }

    #endregion

    public ClientDataContainer ClientData { get; private set; }

    #region - IIntrusiveLinkedListNode<IExerciseEvent> -

    public ExerciseEvent PreviousEvent { get; private set; }

    ExerciseEvent IIntrusiveLinkedListNode<ExerciseEvent>.Previous => PreviousEvent;

    public ExerciseEvent NextEvent { get; private set; }

    ExerciseEvent IIntrusiveLinkedListNode<ExerciseEvent>.Next => NextEvent;

    #endregion

    /// <summary>
    /// The score data of an event read from a Guitar Pro beat: the beat itself; Guitar Pro has no
    /// MusicScore notes, so the note lists are empty.
    /// </summary>
    internal class GpScoreData : ExerciseEventBase.ScoreData
    {
        public readonly PhoneGuitarTab.Tablature.GuitarPro.Beat Beat;

        public GpScoreData(PhoneGuitarTab.Tablature.GuitarPro.Beat beat)
            : base(new List<Note>(), new List<Note>())
        {
            Beat = beat;
        }
    }

    public struct Expression
    {
	    /// <summary>
	    /// Default-initialized, so Type is ExpressionType's zero value and MidiExtent is 0.
	    /// </summary>
	    public static readonly Expression Invalid = new Expression();

	    public Expression(ExpressionType expressionType, float midiExtent)
	    {
		    Type       = expressionType;
		    MidiExtent = midiExtent;
	    }

	    public readonly ExpressionType Type;
	    public readonly float MidiExtent;

	    public bool IsValid => Type != ExpressionType.none;
    }

    public readonly ExerciseEventType                        Type;
    public readonly string                                   Name;
    public readonly bool                                     IsAutoPauseEvent;
    public readonly OnsetNotationType?                       OnsetNotation;
    public readonly StrumDirection?                          ChordStrumDirection;
    public readonly ReadonlyArray<TimeSpan>                  DurationsPerNote;
    public readonly ReadonlyArray<sbyte>                     Frets;
    public readonly ReadonlyArray<sbyte>                     Fingers;
    public readonly ReadonlyArray<ActionType>                Actions;
    public readonly ReadonlyArray<Expression>?               Expressions;
    public readonly ReadonlyArray<ExerciseAnnotation>?       Annotations;
    public readonly System.Collections.ObjectModel.ReadOnlyCollection<Note>  Notes;
    public readonly System.Collections.ObjectModel.ReadOnlyCollection<Note>  TiedNotes;
    public readonly System.Collections.ObjectModel.ReadOnlyCollection<Note>  AllNotes;
    public readonly ScoreRegion ScoreRegion;
    /// <summary>The Guitar Pro beat the event was read from; null for events of other scores.</summary>
    public readonly PhoneGuitarTab.Tablature.GuitarPro.Beat GpBeat;

    /// <summary>
    /// The chord area (arpeggio or strumming region event) this event is played in: the nearest
    /// chord-area event before it in the same score region. Null for events outside a score
    /// region and for the chord areas themselves.
    /// </summary>
    public ExerciseEvent ParentChordArea
    {
        get
        {
            // Events outside a region and chord-area events themselves get null at once.
            if (ScoreRegion == null || Type.IsChordAreaEvent())
                return null;

            // Walks backwards only while the events share this region (compared with ==), so a
            // chord area in an earlier region is never returned. The first chord area met, which
            // is the nearest, is returned.
            for (var previous = PreviousEvent; previous != null && previous.ScoreRegion == ScoreRegion; previous = previous.PreviousEvent)
            {
                if (previous.Type.IsChordAreaEvent())
                    return previous;
            }
            return null;
        }
    }

    public Expression GetBendExpressionIfAny()
    {
	    // Returns Expression.Invalid when there are no expressions or none is a bend; otherwise
	    // returns the first bend in array order.
	    if (Expressions.HasValue == false)
		    return Expression.Invalid;

	    for (var iExpression = 0; iExpression < Expressions.Value.Length; iExpression++)
	    {
		    var expression = Expressions.Value[iExpression];
			if (expression.Type.IsBend())
				return expression;
	    }

	    return Expression.Invalid;
    }

    /// <summary>
    /// True only for chord-type events that have a non-empty name and more than one pitched string,
    /// as counted by FretsAndActions.GetPitchedStringCount. Name is dereferenced here for chord
    /// events.
    /// </summary>
    public bool ShouldDisplayAsChord() => Type == ExerciseEventType.chord && Name.Length > 0 && FretsAndActions.GetPitchedStringCount(this) > 1;

    /// <summary>Whether this event starts before the other one.</summary>
    public bool Precedes(ExerciseEvent other) => Onset < other.Onset;

    /// <summary>
    /// This event, or the first one after it that is played (no meta event); null when only meta
    /// events follow.
    /// </summary>
    public ExerciseEvent GetNextNonMetaEventOrThis()
    {
        ExerciseEvent exerciseEvent = this;
        // Starts at this event itself and follows NextEvent past meta events. Running off the end
        // of the list returns null.
        while (exerciseEvent != null && exerciseEvent.Type.IsMetaEvent())
            exerciseEvent = exerciseEvent.NextEvent;
        return exerciseEvent;
    }
}

/// <summary>
/// Compares events by their frets alone, through Frets.FretsAreEqual, so events at different times
/// with the same fretting count as equal. Hashes come from Frets.UniqueIdForFrets.
/// </summary>
public class ExerciseEventFretsEqualityComparer : IEqualityComparer<ExerciseEvent>
{
    public ExerciseEventFretsEqualityComparer()
    {
    }

    public bool Equals(ExerciseEvent left, ExerciseEvent right)
    {
        // Two nulls are equal, and a null never equals a non-null event.
        if (right == null && left == null)
            return true;

        if (left == null || right == null)
            return false;

        return Frets.FretsAreEqual(left, right);
    }

    public int GetHashCode(ExerciseEvent obj) => Frets.UniqueIdForFrets(obj).GetHashCode();
}
