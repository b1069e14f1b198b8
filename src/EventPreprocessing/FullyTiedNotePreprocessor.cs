/*
 * Merges a chord that opens ties with following chords that only continue it, so a held chord
 * leaves as one event with a widened time range. One chord waits in pendingChord. Each next chord
 * is either merged into it or releases it and takes its place. With nothing pending, a chord with
 * no open tie passes straight through, except that a chord closing a tie is dropped. Flush
 * releases the waiting chord, so it must run at the end of the stream.
 */
using Drasaren.WelEvaluator;
using System.Collections.Generic;
using System.Linq;

namespace EventPreprocessing
{
  class FullyTiedNotePreprocessor : GenericBufferingPreprocessor<GpBeatEvent>
  {
    private GpBeatEvent pendingChord;

    public static readonly YLog Log = new YLog("FullyTiedNotePreprocessor", YLog.Level.Info);

    public override IEnumerable<ExerciseEventBase> Process(GpBeatEvent eventBuilder)
    {
      if (pendingChord != null)
      {
        if (AreCotiguousChords(pendingChord, eventBuilder))
          MergeChords(pendingChord, eventBuilder);
        else
        {
          // In the released chord, strings that close a tie lose their fret and action, leaving
          // only freshly played strings.
          SetTiedNoteEventUntied(pendingChord);
          yield return pendingChord;
          // The new chord takes the slot whatever its ties are, so it may absorb later chords
          // itself.
          pendingChord = eventBuilder;
        }
      }
      else if (eventBuilder.Ties.Any(tie => tie == GuitarProFileTool.Tie.Open))
        pendingChord = eventBuilder;
      else if (!eventBuilder.Ties.Any(tie => tie == GuitarProFileTool.Tie.Close))
      {
        yield return eventBuilder;
      }
    }

    public override IEnumerable<ExerciseEventBase> Flush()
    {
      if (pendingChord != null)
        yield return pendingChord;
      pendingChord = null;
    }

    private static bool AreCotiguousChords(GpBeatEvent previous, GpBeatEvent next)
    {
      // Both events must report HasNotes; otherwise they are never merged.
      if (!previous.HasNotes || !next.HasNotes)
        return false;

      // Every fretted string of previous must be tied into next (Close), no unfretted one may be,
      // and any Open tie starts a new chord. Example: frets {3,-1} with next ties {Close,None}
      // merge, but with ties {None,None} they don't.
      for (int index = 0; index < previous.StringCount; ++index)
      {
        bool hasFret = previous.frets[index] != -1;
        bool isTiedFromPrevious = next.Ties[index] == GuitarProFileTool.Tie.Close;
        bool opensNewTie = next.Ties[index] == GuitarProFileTool.Tie.Open;
        if (opensNewTie || hasFret != isTiedFromPrevious)
          return false;
      }
      return true;
    }

    private static void MergeChords(GpBeatEvent previous, GpBeatEvent next)
    {
      // Time becomes the union of both ranges and annotations are concatenated. Expressions and
      // strum direction keep the first non-null value.
      previous.time = previous.time.Union(next.time, false);

      if (previous.Annotations == null)
        previous.Annotations = next.Annotations;
      else if (next.Annotations != null)
        previous.Annotations.AddRange(next.Annotations);

      previous.expressions = previous.expressions ?? next.expressions;
      previous.ChordStrumDirection = previous.ChordStrumDirection ?? next.ChordStrumDirection;
    }

    private static void SetTiedNoteEventUntied(GpBeatEvent chord)
    {
      for (int index = 0; index < chord.StringCount; ++index)
      {
        if (chord.Ties[index] == GuitarProFileTool.Tie.Close)
        {
          chord.frets[index] = -1;
          chord.actions[index] = ActionType.None;
        }
      }
    }
  }
}
