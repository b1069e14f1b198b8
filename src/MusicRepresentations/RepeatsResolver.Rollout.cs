// The recursive half of the game's RepeatsResolver: walks the measures in play order.
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

namespace MusicRepresentations
{
    public partial class RepeatsResolver
    {
        /// <summary>The largest pass an alternative-ending mask can name (one bit per pass).</summary>
        private const int MaxEndingPass = 8;

        /// <summary>
        /// Yields the measure indices from firstMeasureIndex to lastMeasureIndex in play order.
        /// repeatPass is the pass through the current repeat (1 = first time); a measure that
        /// belongs to alternative endings is only played on the passes its mask names. An end-repeat
        /// sign goes back to the closest begin-repeat sign NumberOfRepetitions times. jumpPass counts
        /// the jumps taken so far (1 = none): on the first pass backward jumps (D.C., D.S.) are
        /// taken, after one forward jumps (to coda); after a jump repeats are not played again.
        /// </summary>
        private static IEnumerable<int> rollout(IList<Measure> measures, int firstMeasureIndex, int lastMeasureIndex, int repeatPass, int jumpPass)
        {
            var timesRepeated = new Dictionary<int, int>();
            int pass = repeatPass;
            bool cameBack = false;
            int index = firstMeasureIndex;
            while (index <= lastMeasureIndex && index < measures.Count)
            {
                Measure measure = measures[index];
                // A begin-repeat reached going forward starts a new repeat.
                if (measure.BeginRepeat && !cameBack && jumpPass == 1)
                {
                    pass = 1;
                }
                cameBack = false;

                byte ending = FindAlternateEndingNumber(measures, index, -1);
                if (ending != 0 && pass <= MaxEndingPass && (ending & (1 << (pass - 1))) == 0)
                {
                    index++;
                    continue;
                }

                yield return index;

                MeasureJump jump = measure.Jumps.Find(j => jumpPass == 1 ? j.To <= j.From : j.To > j.From);
                if (jump != null && jumpPass < 3)
                {
                    foreach (int next in rollout(measures, jump.To, lastMeasureIndex, pass, jumpPass + 1))
                    {
                        yield return next;
                    }
                    yield break;
                }

                if (measure.NumberOfRepetitions > 0 && jumpPass == 1)
                {
                    int count;
                    timesRepeated.TryGetValue(index, out count);
                    if (count < measure.NumberOfRepetitions)
                    {
                        timesRepeated[index] = count + 1;
                        pass++;
                        index = FindBeginRepeatIndex(measures, index, firstMeasureIndex);
                        cameBack = true;
                        continue;
                    }
                    timesRepeated[index] = 0;
                }
                index++;
            }
        }
    }
}
