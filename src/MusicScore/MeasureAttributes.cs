/*
 * Groups a measure's divisions, key, time signature and staff count. By default it uses 96
 * divisions, key (0, "major"), 4/4 time and one staff.
 */
using MusicXMLUtils.Structure;

namespace MusicScore
{
	public class MeasureAttributes
    {
		public MeasureAttributes() : this(96)
		{
		}

		public MeasureAttributes(int divisions) : this(divisions, new KeySignature(0, "major"), new TimeSignature(4,4), 1)
		{
		}

		public MeasureAttributes(int divisions, KeySignature key, TimeSignature time, int staves)
		{
			Divisions = divisions;
			Key = key;
			Time = time;
			Staves = staves;
		}

		public int Divisions { get; set; }
		public KeySignature Key { get; set; }
		public TimeSignature Time { get; set; }
		public int Staves { get; set; }

		/// <summary>
		/// Staves is left out of the text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[MeasureAttributes: Divisions={0}, {1}, {2}]", Divisions, Key, Time);
		}
    }
}
