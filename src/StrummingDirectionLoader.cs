/*
 * Decides whether a chord is strummed down or up, both for score notes (with their XML technical
 * markings) and for Guitar Pro beats. A per-measure detection mode is chosen first from note
 * onsets, then each chord's direction comes from written bow or pick-stroke marks, from its beat
 * position, or from marks with timing as fallback, as the display mode selects. The static
 * Override replaces the caller's display mode on both paths. A chord of exactly two pitch classes
 * a fourth or fifth apart is always timed in Double mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using MusicScore;
using MusicXMLUtils.Structure;
using PhoneGuitarTab.Tablature.GuitarPro;

public static class StrummingDirectionLoader
{
    /// <summary>
    /// Basic makes whole beats down strokes; Double makes every half beat a down stroke.
    /// </summary>
    public enum DetectionMode
    {
        Basic,
        Double,
    }

    /// <summary>
    /// Global state: when set, it wins over whatever display mode any caller passes.
    /// </summary>
    public static StrummingDisplayMode? Override { get; set; } 

    public static DetectionMode GetDetectionModeFromMeasureNotes(IEnumerable<MusicScore.Note> notes)
    {
        // Rests are ignored; a note at beat 1.5 stays on the grid, while one at 1.25 leaves a
        // nonzero remainder and selects Double.
        if (notes.Where(x => !x.Rest).Any(x => x.ParentMeasure.TicksToBeats(x.OnsetTick) % 0.5 != 0))
            return DetectionMode.Double;

        return DetectionMode.Basic;
    }

    /// <summary>
    /// The detection mode of a Guitar Pro measure: Double when a sounding beat starts off the
    /// eighth-note grid (beat positions counted in quarter notes), Basic otherwise.
    /// </summary>
    public static DetectionMode GetDetectionMode(IEnumerable<Beat> beats)
    {
        const int ticksPerQuarter = 3360;
        // Positions come from summing durations, so the beats must be in measure order, starting
        // at the measure's first tick.
        int onsetTicks = 0;
        foreach (var beat in beats)
        {
            // Half a quarter is 1680 ticks, so a sounding beat at tick 840 returns Double; rests
            // and empty beats are skipped here but still advance the position below.
            if (!beat.RestBit && !beat.EmptyBit && onsetTicks % (ticksPerQuarter / 2) != 0)
                return DetectionMode.Double;
            onsetTicks += GuitarProToMusicScoreConverter.ToNotationDuration(beat).ToTicks(ticksPerQuarter);
        }

        return DetectionMode.Basic;
    }

    public static StrumDirection? GetStrumDirection(IList<MusicScore.Note> notes, DetectionMode mode, StrummingDisplayMode displayMode)
    {
        displayMode = Override ?? displayMode;
        // Fewer than two notes is not treated as a strum, so there is no direction.
        if (notes.Count < 2 || displayMode == StrummingDisplayMode.Off)
            return null;

        if(HasPowerChordStrumming(notes))
            mode = DetectionMode.Double;

        var firstNote = notes[0];
        // Only the first note's onset is used, so the notes are expected to start together as one
        // chord.
        var noteStartBeat = firstNote.ParentMeasure.TicksToBeats(firstNote.OnsetTick);

        switch (displayMode)
        {
            case StrummingDisplayMode.Parse:
                return notes.ParseStrumDirection();
            case StrummingDisplayMode.Detect:
                return DetectStrumFromTiming(noteStartBeat, mode);
            case StrummingDisplayMode.ParseAndDetect:
                var strumDirection = notes.ParseStrumDirection();
                // Written markings take precedence; timing is used only when neither bow mark is
                // found.
                return strumDirection ?? DetectStrumFromTiming(noteStartBeat, mode);
            default:
                throw new NotImplementedException("Unhandled StrummingDisplayMode");
        }
    }

    static StrumDirection? ParseStrumDirection(this IEnumerable<MusicScore.Note> notes)
    {
        var technicals = notes
            .SelectMany(x => x.XmlNote.GetTechnicals())
            .SelectMany(x => x.ItemsElementName ?? new TechnicalItem[0])
            .ToArray();

        // DownBow is checked first, so a chord carrying both marks comes out Down.
        if (technicals.Any(x => x == TechnicalItem.DownBow))
            return StrumDirection.Down;

        if (technicals.Any(x => x == TechnicalItem.UpBow))
            return StrumDirection.Up;

        return null;
    }

    static StrumDirection DetectStrumFromTiming(float startBeat, DetectionMode mode)
    {
        // With && binding tighter than ||, Basic gives Down at beat 2.0 and Up at 2.5; Double
        // gives Down at 2.5 and Up at 2.25.
        if (mode == DetectionMode.Basic && startBeat % 1 == 0 || 
            (mode == DetectionMode.Double && startBeat % 0.5 == 0))
            return StrumDirection.Down;

        return StrumDirection.Up;
    }

    internal static bool HasPowerChordStrumming(IList<MusicScore.Note> notes)
    {
        // Octave doublings collapse, so C-G-C yields classes 0 and 7, difference 7, a power chord;
        // the absolute value makes G-C count the same.
        var noteClasses = notes.Select(x => x.NotePitch.GetPitchClassIndex()).Distinct().ToArray();

        if (noteClasses.Length != 2)
            return false;

        var difference = Math.Abs(noteClasses[0] - noteClasses[1]);

        return difference == 5 || difference == 7;
    }

    /// <summary>
    /// The strum direction of a Guitar Pro beat, written into the actions of its struck strings
    /// (Down or Up), as GetStrumDirection decides it for score notes: from the beat's pick stroke,
    /// or from its position (in quarter notes) in the measure; a power chord is timed by half beats.
    /// A single note, or display mode Off, leaves the actions as they are.
    /// </summary>
    public static void GetStrummingDirection(sbyte[] openStringNotes, Beat beat, ActionType[] actions, float beatPosition4thNotes,
        DetectionMode mode, StrummingDisplayMode displayMode)
    {
        displayMode = Override ?? displayMode;
        if (beat.Notes.Length < 2 || displayMode == StrummingDisplayMode.Off)
            return;

        // Each pitch class is the string's open note plus the fret, mod 12; notes on strings
        // outside the tuning array are left out.
        var pitchClasses = beat.Notes.Where(n => n.StringIndex < openStringNotes.Length)
            .Select(n => (openStringNotes[n.StringIndex] + n.FretNumber) % 12).Distinct().ToArray();
        if (pitchClasses.Length == 2)
        {
            int difference = Math.Abs(pitchClasses[0] - pitchClasses[1]);
            if (difference == 5 || difference == 7)
                mode = DetectionMode.Double;
        }

        StrumDirection? direction;
        switch (displayMode)
        {
            case StrummingDisplayMode.Parse:
                direction = ParseBeatDirection(beat);
                break;
            case StrummingDisplayMode.Detect:
                direction = DetectStrumFromTiming(beatPosition4thNotes, mode);
                break;
            case StrummingDisplayMode.ParseAndDetect:
                direction = ParseBeatDirection(beat) ?? DetectStrumFromTiming(beatPosition4thNotes, mode);
                break;
            default:
                throw new NotImplementedException("Unhandled StrummingDisplayMode");
        }
        if (!direction.HasValue)
            return;
        // Only actions marked S are rewritten; other string actions keep their values.
        for (int s = 0; s < actions.Length; s++)
            if (actions[s] == ActionType.S)
                actions[s] = direction.Value == StrumDirection.Down ? ActionType.Down : ActionType.Up;
    }

    internal static StrumDirection? ParseBeatDirection(Beat beat)
    {
        if(beat.Effects != null)
        {
            // Pick stroke is checked before the stroke durations, and down before up in each pair.
            if (beat.Effects.PickStroke == PickStroke.Downward)
                return StrumDirection.Down;

            if (beat.Effects.PickStroke == PickStroke.Upward)
                return StrumDirection.Up;

            if (beat.Effects.DownStroke != Duration.Unknown)
                return StrumDirection.Down;

            if (beat.Effects.UpStroke != Duration.Unknown)
                return StrumDirection.Up;
        }

        return null;
    }
}
