/*
 * Holds a note letter plus a semitone alteration and converts it to and from short text such as
 * "C#" or "Bb", and into MusicXMLUtils Root and Bass objects. CreateFrom reads the letter through
 * ParseStep and the accidental through GetAlter, while ToString goes back through DisplayString
 * and GetAlterDisplay.
 */
using MusicXMLUtils.Structure;
using System;

namespace MusicScore
{
    public class StepAndAlter
    {
        public readonly Step Step;
        public readonly int Alter;

        public StepAndAlter(Step aStep, int anAlter = 0)
        {
            Step = aStep;
            Alter = anAlter;
        }

        public Root ToRoot()
        {
            return new Root(Step, Alter);
        }
        public Bass ToBass()
        {
            return new Bass(Step, Alter);
        }

        /// <summary>
        /// Only the first two characters are read, so "c#m" gives C with +1. "bb" gives B with -1
        /// because the letter is upper-cased before matching. Returns null for null, empty or an
        /// unknown letter.
        /// </summary>
        public static StepAndAlter CreateFrom(string aText)
        {
            if (string.IsNullOrEmpty(aText))
            {
                return null;
            }

            var step = ParseStep(aText[0]);
            if(!step.HasValue)
            {
                return null;
            }

            var alter = 0;
            if(aText.Length > 1)
            {
                alter = GetAlter(aText[1]);
            }

            return new StepAndAlter(step.Value, alter);
        }

        private static Step? ParseStep(char aChar)
        {
            switch (char.ToUpper(aChar))
            {
                case 'C': return Step.C;
                case 'D': return Step.D;
                case 'E': return Step.E;
                case 'F': return Step.F;
                case 'G': return Step.G;
                case 'A': return Step.A;
                case 'B': return Step.B;
                default:
                    return null;
            }
        }

        public static string DisplayString(Step aStep, int anAlter)
        {
            return string.Format("{0}{1}", aStep, GetAlterDisplay(anAlter));
        }

        public override string ToString()
        {
            return DisplayString(Step, Alter);
        }

        /// <summary>
        /// Any character other than '#' or lowercase 'b' counts as no alteration, so a trailing "m"
        /// or "7" does not fail.
        /// </summary>
        public static int GetAlter(char aChar)
        {
            switch (aChar)
            {
                case '#': return 1;
                case 'b': return -1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only +1 and -1 have a symbol, so an alter of 2 or -2 shows as the bare letter and would
        /// parse back as 0.
        /// </summary>
        public static string GetAlterDisplay(int anAlter)
        {
            switch (anAlter)
            {
                case 1: return "#";
                case -1: return "b";
                default:
                    return string.Empty;
            }
        }
    }
}
