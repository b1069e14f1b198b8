using Drasaren.WelEvaluator;
using System.Collections.Generic;
using System.Linq;

namespace EventPreprocessing
{
  class IaDUbVB : DOXMUFe<VMIHYDB>
  {
    private VMIHYDB pendingChord;

    public static readonly YLog Log = new YLog("FullyTiedNotePreprocessor", YLog.Level.Info);

    public override IEnumerable<DZMQKcf> Process(VMIHYDB eventBuilder)
    {
      if (pendingChord != null)
      {
        // Contiguous chords are folded into the pending one, which stays pending so further ties
        // can keep extending it.
        if (AreCotiguousChords(pendingChord, eventBuilder))
          MergeChords(pendingChord, eventBuilder);
        else
        {
          // Notes still marked as tie-closing are cleared before release so they are not scored as
          // fresh attacks.
          SetTiedNoteEventUntied(pendingChord);
          yield return pendingChord;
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

    public override IEnumerable<DZMQKcf> Flush()
    {
      if (pendingChord != null)
        yield return pendingChord;
      pendingChord = null;
    }

    private static bool AreCotiguousChords(VMIHYDB previous, VMIHYDB next)
    {
      // Both events must report EHIKXbA; otherwise they are never merged.
      if (!previous.EHIKXbA || !next.EHIKXbA)
        return false;

      for (int index = 0; index < previous.HAbGASe; ++index)
      {
        bool hasFret = previous.frets[index] != -1;
        bool isTiedFromPrevious = next.Ties[index] == GuitarProFileTool.Tie.Close;
        bool opensNewTie = next.Ties[index] == GuitarProFileTool.Tie.Open;
        // Merging needs every sounding string to be tied onward and no silent string to close a
        // tie; any new tie breaks the chain.
        if (opensNewTie || hasFret != isTiedFromPrevious)
          return false;
      }
      return true;
    }

    private static void MergeChords(VMIHYDB previous, VMIHYDB next)
    {
      previous.time = previous.time.Union(next.time, false);

      // Annotations are combined, with the earlier event's list receiving the later ones.
      if (previous.KBGLNXe == null)
        previous.KBGLNXe = next.KBGLNXe;
      else if (next.KBGLNXe != null)
        previous.KBGLNXe.AddRange(next.KBGLNXe);

      // The earlier event's values win; the later ones only fill gaps.
      previous.BKBQINB = previous.BKBQINB ?? next.BKBQINB;
      previous.GIRSYbB = previous.GIRSYbB ?? next.GIRSYbB;
    }

    private static void SetTiedNoteEventUntied(VMIHYDB chord)
    {
      for (int index = 0; index < chord.HAbGASe; ++index)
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
