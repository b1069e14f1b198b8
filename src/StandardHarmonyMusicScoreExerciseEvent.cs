/*
 * Builds an exercise event from a group of score notes that sound together. The constructor
 * derives the time range from the first pitched note and its ties, parses annotations, keeps the
 * onset notes and their tied continuations as score data, and maps bends into per-string
 * expressions. The context then picks one of two fillings: fretted input takes strings and frets
 * straight from the notes and adds a chord name and strum direction, while non-fretted input
 * derives frets from pitch against a tuning and places notes on strings in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;
using Drasaren.WelEvaluator;
using Expression = ExerciseEvent.Expression;

internal class StandardHarmonyMusicScoreExerciseEvent : ExerciseEventBase
{
    public readonly List<MusicScore.Note> Notes;
    public readonly List<MusicScore.Note> TiedNotes;

    public class FrettedContext
    {
        public readonly List<HarmonyEvent> HarmonyList;
        public readonly StrummingDirectionLoader.DetectionMode StrummingDetectionMode;
        public readonly StrummingDisplayMode StrummingDisplayMode;
        public FrettedContext(List<HarmonyEvent> harmonyList, StrummingDirectionLoader.DetectionMode strummingDetectionMode, StrummingDisplayMode strummingDisplayMode)
        {
            HarmonyList = harmonyList;
            StrummingDetectionMode = strummingDetectionMode;
            StrummingDisplayMode = strummingDisplayMode;
        }
    }

    public class NonFrettedContext
    {
        public readonly IList<sbyte> TuningNotes;
        public readonly IList<int> HandOffsetsForStaves;
        public NonFrettedContext(IList<sbyte> tuningNotes, IList<int> handOffsetsForStaves)
        {
            TuningNotes = tuningNotes;
            HandOffsetsForStaves = handOffsetsForStaves;
        }
    }

    public StandardHarmonyMusicScoreExerciseEvent(List<MusicScore.Note> musicScore, Either<FrettedContext, NonFrettedContext> context) : base(null)
    {
        // Falls back to the first note when none has a pitch; the list must not be empty, since
        // indexing an empty list throws.
        var firstNoteWithPitch = musicScore.FirstOrDefault(note => note.NotePitch != null) ?? musicScore[0];

        MusicScore.Note lastTiedNoteOfFirst = MusicScore.Utilities.FindLastTiedNote(firstNoteWithPitch, true);

        var startTime = firstNoteWithPitch.AudioOnset;
        // The end is taken from the last note tied from the first one, so ties extend the event,
        // e.g. an onset at 2.0 s with a tie ending at 3.5 s spans 1.5 s.
        var endTime = lastTiedNoteOfFirst.AudioEnd;

        // Time is set before annotations are parsed, since they take time.Start as their
        // reference.
        this.time = TimeRange.FromStartAndEnd(startTime, endTime);

        /*Annotations:*/
        this.Annotations = musicScore
            .Where(x => x.Directions != null)
            .SelectMany(x => ExerciseAnnotation.Parse(x.Directions, time.Start))
            .ToList();

        Notes = musicScore.Where(note => note.NotePitch != null && note.IsOnsettingNoteByTies()).ToList();

        TiedNotes = Notes.SelectMany(note => note.GetAdjacentTiedNotes(true)).ToList();

        this.ScoreReference = new ScoreData(Notes, TiedNotes);

        foreach(var note in Notes.Concat(TiedNotes).Where(_ => _.Bend != null))
        {
            // The expression array is created at the first bent note, sized by string count, so
            // events without bends keep expressions null; each bend lands at its note's string
            // index.
            this.expressions = this.expressions ?? new Expression[StringCount];
            this.expressions[note.StringAndFret.StringIndex] = GpBendToWelBend(note.Bend);
        }

        context.Switch(
            frettedContext =>
            {
                // Every action starts as Unspecified, so a string without a note counts as silent.
                actions.Fill(ActionType.Unspecified);
                if (Notes.Count > 0)
                {
                    // The name comes from the first harmony starting at the same time as the first
                    // onset note; without a match Name stays empty.
                    HarmonyEvent harmonyEvent = frettedContext.HarmonyList.Find(harmony => harmony.IsStartingSameTime(Notes[0]));
                    if(harmonyEvent != null)
                    {
                        Name = harmonyEvent.Item.GetDisplayString();
                    }
                }

                foreach (MusicScore.Note note in Notes)
                {
                    int stringIndex = note.StringAndFret.StringIndex;
                    // Muted notes and X heads still record their fret but get action M, which
                    // makes the string silent for pitch checks.
                    if (note.StringAndFret.IsMuted || note.Head.IsX())
                    {
                        this.actions[stringIndex] = ActionType.M;
                    }
                    else
                    {
                        this.actions[stringIndex] = ActionType.S;
                    }

                    frets[stringIndex] = (sbyte)note.StringAndFret.Fret;
                    if (note.Finger != null)
                    {
                        PhoneGuitarTab.Tablature.GuitarPro.Fingering? gpFinger = note.Finger.Value.MusicScoreFingeringToGpFingering();
                        // A finger with no equivalent becomes -1; a note without a finger keeps
                        // the default -1.
                        fingers[stringIndex] = gpFinger.HasValue ? (sbyte)gpFinger : (sbyte)-1;
                    }

                    MusicScore.Note lastTiedNote = MusicScore.Utilities.FindLastTiedNote(note, true);
                    // Durations run from the event start to the end of each note's last tie, not
                    // from the note's own onset.
                    TimeSpan duration = lastTiedNote.AudioEnd - time.Start;

                    durationsPerNote[stringIndex] = duration;
                }
                /* Strumming */
                if (Notes.Count > 1)
                {
                    // Strum direction is detected when more than one note sounds; a single note
                    // leaves it null.
                    this.ChordStrumDirection = StrummingDirectionLoader.GetStrumDirection(Notes, frettedContext.StrummingDetectionMode, frettedContext.StrummingDisplayMode);
                }

            },
            nonFrettedContext =>
           {
               if (Notes.Count > StringCount)
               {
                   UnityEngine.Debug.LogWarning("Too many notes in MusicScore event!");
               }

               //May happen, for example, when transposing for Ukulele where some higher notes are transposed "out of bounds" threby creating two notes on the same string:
               MusicScore.Note[] distinctNotes = Notes.Distinct(MusicScore.Note.RoundedMidiPitchComparer.Instance).Take(StringCount).ToArray();
               // Here index i is a slot in order of the distinct notes, not a string taken from
               // the score, and at most StringCount notes are kept; each fret is the pitch minus
               // that slot's tuning note, e.g. 67 against 60 gives 7.
               for (int i = 0; i < distinctNotes.Length; i++)
               {
                   MusicScore.Note note = distinctNotes[i];
                   sbyte midiNote = (sbyte)note.NotePitch.GetRoundedMidiPitch();
                   frets[i] = (sbyte)(midiNote - nonFrettedContext.TuningNotes[i]);

                   MusicScore.Note lastTiedNote = MusicScore.Utilities.FindLastTiedNote(note, true);
                   TimeSpan duration = lastTiedNote.AudioEnd - time.Start;

                   durationsPerNote[i] = duration;

                   int finger = 0;
                   if (note.Finger != null)
                   {
                       finger = (int)note.Finger;
                       if (finger < 0)
                       {
                           finger = 0;
                       }
                   }
                   // Negative or missing fingers count as 0, then each staff adds five times its
                   // hand offset, e.g. finger 2 on a staff with offset 1 gives 7.
                   finger += nonFrettedContext.HandOffsetsForStaves[note.Staff] * 5;
                   fingers[i] = (sbyte)finger;
               }
           });
    }

    private static ExerciseEvent.Expression GpBendToWelBend(Bend GpBend)
    {
        if(GpBend == null)
        {
            return Expression.Invalid;
        }

        float value = GpBend.Value.ConvertGpBendValueToSemitones();

        ExpressionType welBendType;
        // The amount is converted to semitones first; ContinuousBend is mapped like BendRelease,
        // and any other type falls back to bend.
        switch (GpBend.Type)
        {
            case BendType.Bend:
                welBendType = ExpressionType.bend;
                break;
            case BendType.BendRelease:
                welBendType = ExpressionType.bendRelease;
                break;
            case BendType.PreBendRelease:
                welBendType = ExpressionType.preBendRelease;
                break;
            case BendType.ContinuousBend:
                welBendType = ExpressionType.bendRelease;
                break;
            case BendType.PreBendHoldRelease:
                welBendType = ExpressionType.preBendHoldRelease;
                break;
            default:
                welBendType = ExpressionType.bend;
                break;
        }

        return new Expression(welBendType, value);
    }
}
