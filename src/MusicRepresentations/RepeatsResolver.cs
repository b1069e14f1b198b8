using System.Collections.Generic;
using static PhoneGuitarTab.Tablature.GuitarPro.AddInfo;
using PhoneGuitarTab.Tablature.GuitarPro;

namespace MusicRepresentations
{
    /// <summary>
    /// Parses the extra record stream information for repeats
    /// </summary>
    public partial class RepeatsResolver
    {

        /// <summary>
        /// Converts Direction Measures to something easier to work with (MeasureJumps)
        /// </summary>
        /// <param name="directions">the directions</param>
        /// <returns>a list of jumps found in it</returns>
        public static List<MeasureJump> ResolveJumps(DirectionMeasures directions)
        {
            List<MeasureJump> jumpList = new List<MeasureJump>();

            if (directions == null || !directions.AnyDirectionsDefined())
            {
                return jumpList;
            }

            // Handle jumps with no origin
            System.Action<int?> jumpNoWhere = (to) =>
            {
                if (to != null)
                {
                    // Da capo jumps always go to measure 0. Note that the constructor takes (from,
                    // to), so this passes the sign's measure as From.
                    jumpList.Add(new MeasureJump(to.Value, 0));
                }
            };

            jumpNoWhere(directions.DaCapo);
            jumpNoWhere(directions.DaCapoAlCoda);
            jumpNoWhere(directions.DaCapoAlDoubleCoda);
            jumpNoWhere(directions.DaCapoAlFine);

            System.Action<int?, int?> jumpOrigin = (to, alwaysFrom) =>
            {
                if (to != null && alwaysFrom != null)
                {
                    // Segno jumps are only added when both the D.S. sign and its matching segno
                    // exist.
                    jumpList.Add(new MeasureJump(to.Value, alwaysFrom.Value));
                }
            };

            jumpOrigin(directions.DaSegno, directions.Segno);
            jumpOrigin(directions.DaSegnoAlCoda, directions.Segno);
            jumpOrigin(directions.DaSegnoAlDoubleCoda, directions.Segno);
            jumpOrigin(directions.DaSegnoAlFine, directions.Segno);

            jumpOrigin(directions.DaDoubleSegno, directions.DoubleSegno);
            jumpOrigin(directions.DaDoubleSegnoAlCoda, directions.DoubleSegno);
            jumpOrigin(directions.DaDoubleSegnoAlDoubleCoda, directions.DoubleSegno);
            jumpOrigin(directions.DaDoubleSegnoAlFine, directions.DoubleSegno);

            // temporoarily move them up in the list
            jumpList.Sort((a, b) => a.From.CompareTo(b.From));

            // these measure coda branches are temporarily put
            // into the jump list before being interleaved, since it's okay
            // that they appear out of order in it
            jumpOrigin(directions.DaCoda, directions.Coda);
            jumpOrigin(directions.DaDoubleCoda, directions.DoubleCoda);

            return jumpList;
        }


        /// <summary>
        /// Yields enumerator-wise the indices of the measures, in Blue Book order,
        /// rolled out one time
        /// </summary>
        public static IEnumerable<int> RolloutMeasureIndices(IList<Measure> measures, DirectionMeasures directions)
        {
            // temporarily put them in the jump list
            List<MeasureJump> jumps = ResolveJumps(directions);
            // Jumps are attached to the shared Measure objects for the duration of the rollout,
            // and the same objects are detached afterwards.
            jumps.ForEach(t =>
            {
                if (t.From >= 0 && t.From < measures.Count)
                {
                    measures[t.From].Jumps.Add(t);
                }
            });

            // Removal happens when enumeration completes, is abandoned early, or throws.
            try
            {
                foreach (int measureIndex in rollout(measures, 0, measures.Count - 1, 1, 1))
                {
                    yield return measureIndex;

                }
            }
            finally
            {
                // clear them out again
                jumps.ForEach(t =>
                {
                    if (t.From >= 0 && t.From < measures.Count)
                    {
                        measures[t.From].Jumps.Remove(t);
                    }
                });
            }
        }

        /// <summary>
        /// Finds the index of the closest "begin repeat" sign in this measure's ancestry
        /// or the start measure
        /// </summary>
        /// <param name="measures">the list of measures</param>
        /// <param name="currentMeasureIndex">the current position</param>
        /// <param name="firstMeasureIndex">the lowest ancestor it can go, past, at this layer of recursion</param>
        /// <returns>the earliest encountered "begin repeat" measure</returns>
        private static int FindBeginRepeatIndex(IList<Measure> measures, int currentMeasureIndex, int firstMeasureIndex)
        {
            // firstMeasureIndex itself is never tested, because it is returned anyway when no
            // begin-repeat sign is found.
            for (; currentMeasureIndex > firstMeasureIndex; currentMeasureIndex--)
            {
                if (measures[currentMeasureIndex].BeginRepeat)
                {
                    return currentMeasureIndex;
                }
            }
            return firstMeasureIndex;
        }

        /// <summary>
        /// Finds the 'alternative ending A-value' in this measure's ancestry
        /// or returns 0 if there is none
        /// </summary>
        /// <param name="measures">the measures</param>
        /// <param name="currentMeasureIndex">the current measure</param>
        /// <param name="firstMeasureIndex">the absolute earliest each can go, including back to before the rollout call's first measure</param>
        private static byte FindAlternateEndingNumber(IList<Measure> measures, int currentMeasureIndex, int firstMeasureIndex)
        {
            for (; currentMeasureIndex > firstMeasureIndex; currentMeasureIndex--)
            {
                // The search stops at a begin-repeat sign, so endings from an earlier repeat block
                // are not seen.
                if (measures[currentMeasureIndex].NumberAltEnding > 0 || measures[currentMeasureIndex].BeginRepeat)
                {
                    return measures[currentMeasureIndex].NumberAltEnding;
                }
            }
            return 0;
        }

        /// <summary>
        /// A repeat rollout jump from one point to another
        /// </summary>
        public class MeasureJump
        {
            public readonly int From;
            public readonly int To;

            public MeasureJump(int from, int to)
            {
                this.From = from;
                this.To = to;
            }
        }


    }
}
