/*
 * Wraps one Guitar Pro beat as an exercise event. The constructor fills the base frets, actions
 * and fingers and a six-slot tie array from the beat, records the beat's duration and chord name,
 * and turns note bends into per-string expressions. It also reads arpeggio or strumming start and
 * end annotations from the beat's text. GpArpeggioRegionsAssigner reads RegionStart, RegionEnd,
 * Ties, EventIndexInMeasure and HasNotes to open and close chord regions. The static helpers write
 * beat data into caller-supplied arrays and convert a bend into an expression.
 */
using EventPreprocessing;
using JetBrains.Annotations;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using static GuitarProFileTool;

internal class GpBeatEvent : ExerciseEventBase
{
    /// <summary>
    /// Six slots, filled by the beat's GetFretsAndActions in the constructor. The region assigner
    /// checks them for hammer-on or pull-off ties.
    /// </summary>
    public readonly Tie[] Ties;
    public readonly float Duration4thNotes;
    public readonly Beat GpBeat;

    /// <summary>
    /// If an arpeggio or strumming region starts at this beat, the type of the region; null otherwise.
    /// </summary>
    public ExerciseEventType? RegionStart { get; set; }

    /// <summary>
    /// If an arpeggio or strumming region ends at this beat, the type of the region; null otherwise.
    /// </summary>
    public ExerciseEventType? RegionEnd { get; set; }

    /// <summary>
    /// Null unless given. With null, the region assigner's leading-tie check never fires and its
    /// measure-start check throws.
    /// </summary>
    public readonly int? EventIndexInMeasure;

    public readonly TimingPreprocessor.Context TimingContext;
    /// <summary>
    /// False for rest and empty beats. The region assigner strips such beats inside a region and
    /// does not pass them to the chain.
    /// </summary>
    public bool HasNotes => !GpBeat.RestBit && !GpBeat.EmptyBit;
    public readonly StrummingDirectionLoader.DetectionMode? StrummingDetectionMode;

    public GpBeatEvent([NotNull] Beat beat, int? eventIndexInMeasure = null, TimingPreprocessor.Context timingContext = null, StrummingDirectionLoader.DetectionMode? strummingDetectionMode = null)
        : base(new ExerciseEvent.GpScoreData(beat))
    {
        GpBeat = beat;
        TimingContext = timingContext;
        StrummingDetectionMode = strummingDetectionMode;

        EventIndexInMeasure = eventIndexInMeasure;
        Ties = new Tie[6];
        Duration4thNotes = beat.BeatDurationTo4thNotes();
        // Fills the base frets, actions and fingers arrays and this beat's Ties in one call.
        beat.GetFretsAndActions(frets, actions, Ties, fingers);
        Name = beat.ChordDiagram.GetChordNameFromDiagram();

        foreach (var note in beat.Notes)
        {
            // Notes without a valid bend leave their slot null. If the array is not yet set, it is
            // created at the first valid bend, sized to StringCount and indexed by the note's
            // string.
            var expression = ToExpression(note.Effects?.Bend);
            if (expression.IsValid)
            {
                expressions = expressions ?? new ExerciseEvent.Expression[StringCount];
                expressions[note.StringIndex] = expression;
            }
        }

        // Each chain stops at its first match, so a beat gets at most one start type and one end
        // type, tested in the order Arpeggio, ArpeggioWithDiagram, ClearArpeggio, Strumming. One
        // beat can carry both a start and an end.
        if (ChordRegionAnnotations.AnnotationParser.IsArpeggioRegionStart(beat.Text))
            RegionStart = ExerciseEventType.Arpeggio;
        else if (ChordRegionAnnotations.AnnotationParser.IsArpeggioRegionWithDiagramStart(beat.Text))
            RegionStart = ExerciseEventType.ArpeggioWithDiagram;
        else if (ChordRegionAnnotations.AnnotationParser.IsClearArpeggioRegionStart(beat.Text))
            RegionStart = ExerciseEventType.ClearArpeggio;
        else if (ChordRegionAnnotations.AnnotationParser.IsStrummingRegionStart(beat.Text))
            RegionStart = ExerciseEventType.Strumming;

        if (ChordRegionAnnotations.AnnotationParser.IsArpeggioRegionEnd(beat.Text))
            RegionEnd = ExerciseEventType.Arpeggio;
        else if (ChordRegionAnnotations.AnnotationParser.IsArpeggioRegionWithDiagramEnd(beat.Text))
            RegionEnd = ExerciseEventType.ArpeggioWithDiagram;
        else if (ChordRegionAnnotations.AnnotationParser.IsClearArpeggioRegionEnd(beat.Text))
            RegionEnd = ExerciseEventType.ClearArpeggio;
        else if (ChordRegionAnnotations.AnnotationParser.IsStrummingRegionEnd(beat.Text))
            RegionEnd = ExerciseEventType.Strumming;
    }

    /// <summary>
    /// The strings of a beat (one slot a string, from the highest): frets (-1 where no note), actions,
    /// left-hand fingers (-1 where none) and notes (1 where the beat strikes the string, 0 where not).
    /// Any array may be null.
    /// </summary>
    internal static void GetFretsAndActions(Beat beat, sbyte[] frets, ActionType[] actions, int[] fingers, sbyte[] notes)
    {
        // The beat reports fingers as sbyte values, so they pass through a temporary array and are
        // widened into the int array. Ties are not requested here.
        sbyte[] leftFingers = fingers == null ? null : new sbyte[fingers.Length];
        beat.GetFretsAndActions(frets, actions, null, leftFingers);
        if (fingers != null)
            for (int i = 0; i < fingers.Length; i++)
                fingers[i] = leftFingers[i];
        // Strings beyond beat.Strings count as not struck. For example, with six notes slots and
        // four entries in Strings, slots 4 and 5 are 0.
        if (notes != null)
            for (int i = 0; i < notes.Length; i++)
                notes[i] = (sbyte)(i < beat.Strings.Length && beat.Strings[i] ? 1 : 0);
    }

    internal static ExerciseEvent.Expression ToExpression([CanBeNull] Bend bend)
    {
        // A missing bend gives Expression.Invalid.
        if (bend == null)
            return ExerciseEvent.Expression.Invalid;

        // The bend amount is converted to semitones before the type is chosen.
        float semitones = MusicScore.GuitarProToMusicScoreConverter.ConvertGpBendValueToSemitones(bend.Value);
        ExpressionType expressionType;
        // BendAndHold maps to bendRelease, the same as BendAndRelease, and any unlisted bend type
        // falls back to bend.
        switch (bend.Type)
        {
            case BendType.BendAndRelease:
                expressionType = ExpressionType.bendRelease;
                break;
            case BendType.Bend:
                expressionType = ExpressionType.bend;
                break;
            case BendType.PreBendAndRelease:
                expressionType = ExpressionType.preBendRelease;
                break;
            case BendType.BendAndHold:
                expressionType = ExpressionType.bendRelease;
                break;
            case BendType.PreBendAndHold:
                expressionType = ExpressionType.preBendHoldRelease;
                break;
            default: // unknowns
                expressionType = ExpressionType.bend;
                break;
        }

        return new ExerciseEvent.Expression(expressionType, semitones);
    }
}
