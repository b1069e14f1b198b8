using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MusicRepresentations;
using MusicXMLUtils.Structure;
using Ionic.Zip;
using UnityEngine;

namespace MusicScore
{
    public static class PitchClassEx
    {
        public static PitchClass Add(this PitchClass pitchClass, int value)
        {
            // The C# remainder keeps the sign of the left operand, so 12 is added and the
            // remainder taken again to wrap negative results into [0, 11].
            // Example: adding 5 to 9 gives 14 % 12 = 2, and adding -11 to 3 gives 4.
            return (PitchClass)(((((int)pitchClass + value)%12) + 12)%12);
        }

        /// <summary>
        ///  Gets the lowest fret (closest to the nut) for the pitch class.
        ///  Gets the lowest diatonic pitch in the given string-tuning that has this pitch class; returns the fret number.
        /// </summary>
        /// <returns>The lowest fret (closest to the nut) for the pitch class.</returns>
        public static int LowestFret(this PitchClass pitchClass, int stringTunePitchClass)
        {
            // Adding 240 (twenty octaves) keeps the left operand non-negative, so C#'s remainder
            // cannot go negative when the string's pitch class is higher than the note's. Example:
            // pitch class 2 on a string tuned to 7 gives (2 + 240 - 7) % 12 = 7. The result is
            // always in [0, 11] as long as stringTunePitchClass is at least -240 and the sum does
            // not overflow.
            int fret = ((int)pitchClass + 240 - stringTunePitchClass ) % 12;
            return fret;
        }

        /// <summary>
        /// The MIDI notes of this pitch class from the one closest to startNote at or above it,
        /// upwards to 127. Example: A from 38 gives 45, 57, 69, …
        /// </summary>
        public static IEnumerable<int> GetClosestMidiNotes(this PitchClass pitchClass, Int24 startNote)
        {
            int first = startNote + ((int)pitchClass - startNote % 12 + 12) % 12;
            for (int note = first; note <= 127; note += 12)
            {
                yield return note;
            }
        }
    }

	public static class Utilities
	{
		/// <summary>A measure's length in quarter notes, e.g. 3 for 3/4 and 3.5 for 7/8.</summary>
		public static float GetMeasureDurationIn4thNoteBeats(ITimeSignature measure)
		{
			return measure.Numerator * 4f / measure.Denominator;
		}

		/// <summary>
		/// The number of step-literals available in pitch nomenclature.
		/// </summary>
		public static readonly int NumberOfPitchSteps = 7;

		/// <summary>
		/// Key signature sharps.
		/// </summary>
		public static readonly Step[] KeySignatureSharps = { Step.F, Step.C, Step.G, Step.D, Step.A, Step.E, Step.B };

		/// <summary>
		/// Key signature flats.
		/// </summary>
		public static readonly Step[] KeySignatureFlats = { Step.B, Step.E, Step.A, Step.D, Step.G, Step.C, Step.F };

		/// <summary>
		/// Gets a Pitch structure for given Midi note number.
		/// </summary>
		/// <returns>The pitch for midi note.</returns>
		public static Pitch GetPitchForMidiNote(int midiNote, bool useSharp)
		{
			// Natural pitch classes are matched by the first switch and black keys by the second,
			// so every one of the twelve classes gets an explicit step and alter.
			PitchClass pitchClass = MidiNoteToPitchClass(midiNote);
            int newOctave = MidiUtilities.GetMidiNoteOctave(midiNote);
            // The C natural built here is only a fallback and stays in place only for a pitch
            // class that neither switch matches.
            Pitch toneWithOctave = new Pitch(MusicXMLUtils.Structure.Step.C, newOctave , 0);
            switch (pitchClass)
            {
                case PitchClass.C:
					toneWithOctave = new Pitch(Step.C, newOctave, 0);
                    break;
                case PitchClass.D:
                    toneWithOctave = new Pitch(Step.D, newOctave, 0);
                    break;
                case PitchClass.E:
                    toneWithOctave = new Pitch(Step.E, newOctave, 0);
                    break;
                case PitchClass.F:
                    toneWithOctave = new Pitch(Step.F, newOctave, 0);
                    break;
                case PitchClass.G:
                    toneWithOctave = new Pitch(Step.G, newOctave, 0);
                    break;
                case PitchClass.A:
                    toneWithOctave = new Pitch(Step.A, newOctave, 0);
                    break;
                case PitchClass.B:
                    toneWithOctave = new Pitch(Step.B, newOctave, 0);
                    break;
            }

            if (useSharp)
            {
                switch (pitchClass)
                {
                    case PitchClass.CSharp:
                        toneWithOctave = new Pitch(Step.C, newOctave, 1);
                        break;
                    case PitchClass.DSharp:
                        toneWithOctave = new Pitch(Step.D, newOctave, 1);
                        break;
                    case PitchClass.FSharp:
                        toneWithOctave = new Pitch(Step.F, newOctave, 1);
                        break;
                    case PitchClass.GSharp:
                        toneWithOctave = new Pitch(Step.G, newOctave, 1);
                        break;
                    case PitchClass.ASharp:
                        toneWithOctave = new Pitch(Step.A, newOctave, 1);
                        break;
                }
            }
            else
            {
                // With flats, each black key is spelled from the step above, for example C#
                // becomes D with alter -1. The octave is kept from the MIDI note, so no black key
                // crosses an octave boundary.
                switch (pitchClass)
                {
                    case PitchClass.CSharp:
                        toneWithOctave = new Pitch(Step.D, newOctave, -1);
                        break;
                    case PitchClass.DSharp:
                        toneWithOctave = new Pitch(Step.E, newOctave, -1);
                        break;
                    case PitchClass.FSharp:
                        toneWithOctave = new Pitch(Step.G, newOctave, -1);
                        break;
                    case PitchClass.GSharp:
                        toneWithOctave = new Pitch(Step.A, newOctave, -1);
                        break;
                    case PitchClass.ASharp:
                        toneWithOctave = new Pitch(Step.B, newOctave, -1);
                        break;
                }
            }

			return toneWithOctave;
        }

        /// <summary>
        /// Gets an Alter structure for given pitch.
        /// </summary>
        /// <param name="pitch">The pitch.</param>
        /// <returns>An <see cref="Accidental" /> object with the correct accidental
        /// symbol corresponding to the pitch's alter property.</returns>
        public static Accidental GetAccidentalForPitch(this Pitch pitch)
        {
            // Any fractional alter is truncated toward zero before matching, so 0.5 becomes 0 and
            // gives no accidental, and -1.5 becomes -1 and gives a flat.
            switch ((int)Math.Truncate(pitch.Alter))
            {
                case 0:
                    return null;
                case 1:
                    return new Accidental(AccidentalValue.Sharp);
                case -1:
                    return new Accidental(AccidentalValue.Flat);
                case 2:
                    return new Accidental(AccidentalValue.DoubleSharp);
                case -2:
                    return new Accidental(AccidentalValue.FlatFlat);
                default:
                    // Alters outside [-2, 2] return no accidental, just as alter 0 does.
                    return null;
            }
		}

		/// <summary>
		/// Converts a midi note into corresponding pitch class using enharmonic equivalence.
		/// </summary>
		/// <param name="midiNote">The midi note.</param>
		/// <returns>PitchClass corresponding to MIDI note.</returns>
		public static PitchClass MidiNoteToPitchClass(int midiNote)
		{
			return (PitchClass)MidiNoteToPitchClassIndex(midiNote);
		}


        /// <summary>
        /// Gets the pitch class index [0, 11] of a pitch expressed as an integer.
        /// Enharmonic equivalent note names are considered same pitch class: this
        /// is not a one-to-one map pitch --> pitch class.
        /// </summary>
        /// <param name="pitch">The pitch.</param>
        /// <returns>The pitch class index corresponding to the specified pitch.</returns>
        public static int MidiNoteToPitchClassIndex(int pitch)
		{
			// Stepping by 120 (ten octaves) brings a negative pitch into range without changing
			// its pitch class, because 120 is a multiple of 12. Example: -1 becomes 119, and 119 %
			// 12 = 11.
			while (pitch < 0)
				pitch += 120; // Add a few octaves before doing modulo operation
			// Once pitch is non-negative, the remainder is always in [0, 11].
			return pitch % 12; // Octaves ignored, return pitch class [0, 11].
		}

		/// <summary>
		/// Extract the xml file (score-partwise / score-timewise) from given (compressed) musicxml file.
		/// </summary>
		/// <param name="file">The file (.mxl, contains a .xml file).</param>
		/// <returns>
		/// Contents of the <see cref="*.xml" /> file that was found from the <see cref="*.mxl" /> file.
		/// If no <see cref="*.xml" /> file was found, then <see langword="null"/> is returned.
		/// </returns>
		public static byte[] ExtractMusicXmlFromCompressedMxl(byte[] file)
		{
            if (file == null)
            {
                return null;
            }
			// The stream overload is wrapped here, so any failure while unzipping is logged and
			// turned into a null result instead of being thrown to the caller.
			try
			{
				using(MemoryStream ms = new MemoryStream(file))
				{
					return ExtractMusicXmlFromCompressedMxl(ms);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Failed to unzip mxl file. Exception = " + e);
				return null;
			}
		}
        /// <summary>
        /// Extract the xml file (score-partwise / score-timewise) from given (compressed) musicxml file.
        /// </summary>
        /// <param name="file">The file (.mxl, contains a .xml file).</param>
        /// <returns>
        /// Contents of the <see cref="*.xml" /> file that was found from the <see cref="*.mxl" /> file.
        /// If no <see cref="*.xml" /> file was found, then <see langword="null"/> is returned.
        /// </returns>
        public static byte[] ExtractMusicXmlFromCompressedMxl(Stream inputStream)
        {
            // The entry "META-INF/container.xml" is excluded because it only describes the
            // package. The first other entry ending in "xml" is taken as the score, so a package
            // with more than one such entry returns whichever one the archive lists first.
            byte[] bytes = Compression.UncompressFirstFile(inputStream, filepath =>
                filepath.EndsWith("xml") &&
                !filepath.EndsWith("container.xml"));
            return bytes;
        }

		/// <summary>
		/// Create a compressed mxl file with given xml string.
		/// </summary>
		/// <param name="filename">Filename to use for the xml inside mxl (*.xml).</param>
		/// <param name="xml">Xml-formed data.</param>
		/// <returns></returns>
		public static byte[] CompressMusicXmlToMxl(string filename, byte[] xml)
		{
			if(xml == null)
			{
				return null;
			}
			try 
			{
				// The container's rootfile full-path must be exactly the same string as the entry
				// name added below, or a reader that follows the container cannot find the score.
				// The filename is inserted as-is, without XML escaping.
				byte[] container = Encoding.UTF8.GetBytes(
						"<?xml version='1.0' encoding='UTF-8' standalone='no' ?>\n" +
						"<container>\n" +
						"<rootfiles>\n" +
						"<rootfile full-path=\"" + filename + "\"/>\n" +
						"</rootfiles>\n" +
						"</container>");
				// The container entry is listed before the score, so the archive holds
				// "META-INF/container.xml" plus the single score file.
				return Compression.CompressFiles(new [] {
					new Compression.File("META-INF/container.xml", container),
					new Compression.File(filename, xml)
				});
			} 
			catch(Exception e)
			{
				UnityEngine.Debug.LogWarning("Failed to zip xml file. Exception = " + e);
				return null;
			}
		}

        /// <summary>
        /// Joins the I enumerable to string.
        /// </summary>
        /// <param name="ie">The ie.</param>
        /// <returns> string represenation of the given IEnumerable</returns>
        public static string JoinIEnumerableToString(this System.Collections.IEnumerable ie)
        {
            // A null collection gives the text "null". Otherwise every element is followed by one
            // space, including the last, and a null element throws when ToString is called on it.
            StringBuilder sb = new StringBuilder();
            if (ie == null)
            {
                return "null";
            }
            foreach (var elem in ie)
            {
                sb.Append(elem.ToString());
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Filters the given type <paramref name="T"/> from <paramref name="elements"/>
        /// and sets them into an output list: <paramref name="destination"/>.
        /// 
        /// CHANGED TO USE LIST AS ARGUMENT INSTEAD OF ICOLLECTION: 
        /// Can't have IReadOnlyCollection as arg since not available in Unity2013.
        /// </summary>
        /// <typeparam name="T">Type of element to search and filter for.</typeparam>
        /// <param name="elements">The elements.</param>
        /// <param name="destination">The output list to which the filtered elements are copied to.</param>
        public static void FilterTypesFromMeasureElements<T>(IList<MeasureTickable> elements, List<T> destination) where T : class
        {
            // The destination list is always cleared first, so elements from an earlier call never
            // remain. Elements are added in the order they appear in the input.
            destination.Clear();
            int n = elements.Count;
            for (int i = 0; i < n; i++)
            {
                T element = elements[i] as T;
                if (element != null)
                {
                    destination.Add(element);
                }
            }
        }
        
        /// <summary>
        /// Select given elements that belong to given staff.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="elements">The elements to search through.</param>
        /// <param name="staff">The staff all the selected elements should belong to.</param>
        /// <returns>A list of all the staff indexable elements in given list that belong to given staff.</returns>
        public static List<T> SelectBelongingToStaff<T>(IList<T> elements, int staff) where T:IStaffIndexable
        {
            List<T> result = new List<T>();
            int n = elements.Count;
            for (int i = 0; i < n; i++)
            {
                if (elements[i].Staff == staff)
                {
                    result.Add(elements[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts elements by onset tick increasingly. 
        /// That is, position within the measure.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="elements">The elements.</param>
        public static void SortByOnsetTick<T>(this List<T> elements) where T : MeasureTickable
        {
			// List.Sort is not a stable sort, so elements that share an onset tick may not keep
			// their original relative order.
			elements.Sort(new OnsetTickComparer<T>());
        }

        /// <summary>
        /// Group elements that have same onset tick position together. 
        /// The list is ordered by increasing onset tick.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="elements">The elements.</param>
        /// <returns></returns>
        public static List<List<T>> GroupWithSameOnsetTicks<T>(IEnumerable<T> elements) where T : MeasureTickable
        {
            // Within each group, elements keep their input order because GroupBy preserves it. The
            // groups themselves are ordered by ascending onset tick.
            return elements.GroupBy(note => note.OnsetTick).OrderBy(gr => gr.Key).Select(grp => grp.ToList()).ToList();
        }

        /// <summary>
        /// Class to help sorting generic type MeasureTickables by onset tick.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class OnsetTickComparer<T> : IComparer<T> where T : MeasureTickable
        {
            public int Compare(T a, T b)
            {
                return (a.OnsetTick).CompareTo(b.OnsetTick);
            }
        }

		/// <summary>
		/// Determine hands for staves based on clef information.
		/// </summary>
		/// <returns>The hands for staves based on clefs.</returns>
		/// <param name="clefs">All clefs of the scrore.</param>
		public static List<int> DetermineHandsForStavesBasedOnClefs(List<Clef> clefs)
		{
			var result = new List<int>();
			// A single F clef is treated as hand 0 and any other single clef as hand 1. Any count
			// other than one or two returns an empty list.
			if (clefs.Count == 1)
			{
				result.Add(clefs[0].Sign == ClefSign.F ? 0 : 1);
			}
			else if (clefs.Count == 2) // Assumes that firts clef refers to grand staff upper staff...
			{
				// With two clefs the result is always [1, 0], whatever signs the clefs have.
				result.Add(1);
				result.Add(0);
			}
			else
			{
				Debug.LogWarning("Currently supporting only two staves for hands, got " + clefs.Count + " clefs.");
			}
            return result;
		}

        /// <summary>
        /// Iterates through the notes from indice <paramref name="index"/> onwards, searching
        /// for a note with the same staff, voice and pitch or percussion as the given note <paramref name="note"/>.
        /// 
        /// If a corresponding note is found, tie- or stop-elements are created to both notes <paramref name="note"/>
        /// and the one corresponding tiedNote found besides it.
        /// 
        /// When both notes have string and fret information, only notes on the same string are accepted.
        /// </summary>
        /// <param name="note">The note to which all potential tied notes are searched to.</param>
        /// <param name="tie">The output tie/stop -element. Null if a corresponding note is NOT found in this method.</param>
        /// <param name="notes">All notes iterated from.</param>
        /// <param name="index">The index indice from which the iteration starts from notes list.</param>
        /// <param name="warnDuplicates">If set, notes that do not start after <paramref name="note"/> are skipped.</param>
        /// <returns>True if a corresponding element was found and data written into <paramref name="tie"/>; false otherwise (tie==null).</returns>
        public static bool AddTiedNoteReferenceIfExists(this Note note, Tie tie, IList<Note> notes, int index, bool warnDuplicates)
        {
            for (int i = index; i < notes.Count; i++)
            {
                Note other = notes[i];
                // Tests
                if (warnDuplicates && note.OnsetTick >= other.OnsetTick)
                {
                    continue;
                }
                if (other.Staff != note.Staff || other.Voice != note.Voice)
                {
                    continue;
                }
                // Pitch alone is not enough: the candidate must also match the note's staff and
                // voice. If both notes carry string data, it must be on the same string as well.
                if (note.XmlNote.PitchOrPercussionEquals(other.XmlNote))
                {
                    // Check string equality if both have non-null stringAndFretReferences
                    if(note.StringAndFret != null && other.StringAndFret != null)
                    {
                        bool stringsEqual = other.StringAndFret.StringIndex == note.StringAndFret.StringIndex;
                        if (!stringsEqual)
                        {
                            continue; // Doesn't count as a ties note... continue the search
                        }
                    }

                    // Valid note found
                    if (other.Ties == null)
                        other.Ties = new List<Tie>();
                    // An existing Stop tie on the candidate is reused instead of adding another,
                    // so calling this again never creates a second Stop entry.
                    Tie stop = other.Ties.FirstOrDefault(t => t.Type == StartStop.Stop);
                    if (stop == null)
                    {
                        stop = new Tie(StartStop.Stop);
                        other.Ties.Add(stop);
                    }

                    // This writes into the caller's tie, which must not be null. The link runs
                    // both ways: the start tie points to the candidate, and the stop tie points
                    // back to the note.
                    tie.TiedNote = other;
                    stop.TiedNote = note;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives each note that continues a tie the fingering of the note the tie comes from, where it
        /// has none of its own (a fingering is written on the first note of a tie). Needs the tie
        /// references (Tie.TiedNote) made first.
        /// </summary>
        public static void CopyFingerInfoForNotesInPart(Part part)
        {
            foreach (Measure measure in part.Measures)
            {
                foreach (Note note in measure.Notes)
                {
                    // A note without ties has no list (Measure drops an emptied one).
                    if (note.Finger != null || note.Ties == null)
                    {
                        continue;
                    }
                    Tie stop = note.Ties.FirstOrDefault(tie => tie.Type == StartStop.Stop && tie.TiedNote != null);
                    if (stop != null)
                    {
                        note.Finger = stop.TiedNote.Finger;
                    }
                }
            }
        }
		 
	    /// <summary>
	    /// Go through MeasureTickables from staffStartIndex to staffEndIndex and
	    /// calculate the times of Measure Tickables in seconds based on the given tempo information from the
	    /// time grid.
	    /// </summary>
	    /// <param name="part">Part to calculate time ic measure tickables.</param>
	    /// <param name="staffStartIndex">Staff start index.</param>
	    /// <param name="staffEndIndex">Staff end index.</param>
	    /// <param name="scoreTimeGrid">Time grid for fast querying of score events.</param>
	    public static void CalculateMeasureTickableTimesInSeconds(this Part part, int staffStartIndex, int staffEndIndex, ScoreTimeGrid scoreTimeGrid)
		{
            for (int i = staffStartIndex; i <= staffEndIndex; i++)
            {
                    
                // Indices past the end of the structure are logged and skipped. Negative indices
                // are not checked here.
                if (i > scoreTimeGrid.MeasureStructure.MeasureIndices.Length - 1)
                {
                    YLog.UnityLogger(YLog.Level.WARNING, "Out-of-bounds measure index for TimeGrid");
                    continue;
                }
                int measureIndex = scoreTimeGrid.MeasureStructure.MeasureIndices[i];
                // A negative entry means the structure has no measure for this position, so its
                // elements keep their previous times.
                if(measureIndex < 0) // Invalid measure index given in structure, not incrementing part time.
                    continue;

                Measure measure = part.Measures[measureIndex];
                var elements = measure.MeasureElements;
                int n = elements.Count;
                for (int j=0; j < n; j++)
                {
                    MeasureTickable elem = elements[j];
                    {
                        // The structure position i, not measureIndex, is passed for the
                        // conversion. A measure that is repeated therefore gets the times of its
                        // last pass through the loop.
                        ScorePosition onset = measure.TicksToScorePosition(i, elem.OnsetTick);
                        elem.AudioOnset = scoreTimeGrid.FromScorePosition(onset);
                        ScorePosition end = measure.TicksToScorePosition(i, elem.EndTick);
                        TimeSpan endTime = scoreTimeGrid.FromScorePosition(end);
                        // The duration is the end time minus the onset time, so it follows any
                        // tempo change between the two.
                        elem.AudioDuration = endTime - elem.AudioOnset;
                    }
                }

            }
            foreach(ScoreRegion region in part.ScoreRegions)
            {
                // Regions are refreshed only after all element times are set, because their ranges
                // depend on those times.
                region.UpdateTimeRange(); // probably could be done in the partial loop above...
            }
        }

        /// <summary>
        /// Calculates the measure tickable times in seconds for all the measures of the given part.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="scoreTimeGrid">The score time grid.</param>
        private static void CalculateMeasureTickableTimesInSeconds(Part part, ScoreTimeGrid scoreTimeGrid)
        {
            int N = scoreTimeGrid.MeasureStructure.MeasureIndices.Length;
            CalculateMeasureTickableTimesInSeconds(part, 0, N-1, scoreTimeGrid);
        }

        /// <summary>
        /// Calculates the measure tickable times in seconds for all the given parts in the score.
        /// Time times are set into audioOnset and audioDuration fields of Measure Tickables.
        /// </summary>
        /// <param name="score">The scoree.</param>
        /// <param name="scoreTimeGrid">The score time grid.</param>
        public static void CalculateMeasureTickableTimesInSeconds(Score score, ScoreTimeGrid scoreTimeGrid)
        {
            foreach (Part part in score.Parts)
            {
                CalculateMeasureTickableTimesInSeconds(part, scoreTimeGrid);
            }
        }

        /// <summary>
        /// Find the last (adjacent) tied note in the direction of chord/etc. progression, not count rests.
        /// </summary>
        /// <param name="note">The note.</param>
        /// <param name="directionForward">if set to <c>direction forward in the measure</c>.</param>
        /// <returns>Last tied note in the direction of the chord progression.</returns>
		public static Note FindLastTiedNote(Note note, bool directionForward)
        {
			Note tiedNote = note.GetAdjacentTiedNote(directionForward);
			if (tiedNote == null)
            {
				return note;
            }
			return FindLastTiedNote(tiedNote, directionForward);
        }

        /// <summary>
        /// Splits the tick duration (<paramref name="tickDuration" />) into segments
        /// of at most one full-note (x/1) in duration.
        /// </summary>
        /// <param name="tickDuration">Duration to split into whole notes.</param>
        /// <param name="divisions">Duration divisions metric [calculations in 4/4].</param>
        /// <param name="tempoPoints">Fractions of a full note at which the remaining duration is kept as one segment.</param>
        /// <returns>List of tick durations that sum to <paramref name="tickDuration" /></returns>
        public static List<int> BreakdownTickDurations(int tickDuration, int divisions, IList<Fraction> tempoPoints)
        {
            int tickDurationLeft = tickDuration;
            List<int> durations = new List<int>();
            // The starting segment length is one whole note, which is four quarters of `divisions`
            // ticks. Example: with divisions 24, the first segment is 96 ticks.
            int forwardStep = 4 * divisions;
            bool checkFunc(Fraction d)
            {
                int? ticks = d.ApplyTo(forwardStep);
                // A tempo point whose ApplyTo returns null never matches. When a point matches,
                // the whole remaining duration is kept as one segment.
                return (ticks == tickDurationLeft) && ticks.HasValue;
            }
            // If divisions is zero or less, the loop never runs and an empty list is returned.
            while (tickDurationLeft > 0 && forwardStep > 0)
            {
                if (tempoPoints.Any(checkFunc))
                {
                    durations.Add(tickDurationLeft);
                    tickDurationLeft = 0;
                }
                else if (tickDurationLeft >= forwardStep)
                {
                    durations.Add(forwardStep);
                    tickDurationLeft -= forwardStep;
                }
                else if (forwardStep > 0)
                {
                    // The segment length is halved only while it stays an integer. Once it is odd,
                    // the rest becomes one final segment. Example: 100 ticks with divisions 24 and
                    // no tempo points gives 96, then the step halves down to 3, and the remaining
                    // 4 becomes the last segment, so the result is [96, 4].
                    if (Fraction.IsDivisible(forwardStep, 2))
                    {
                        forwardStep = forwardStep / 2;
                    }
                    else
                    {
                        durations.Add(tickDurationLeft);
                        tickDurationLeft = 0;
                    }
                }
            }
            return durations;
        }
        /// <summary>
        /// Overload converting int to int.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fromTicksPerQuarter"></param>
        /// <param name="toTicksPerQuarter"></param>
        /// <returns></returns>
        public static int ConvertTicksToNewBase(int value, int fromTicksPerQuarter, int toTicksPerQuarter)
        {
            if (fromTicksPerQuarter == toTicksPerQuarter)
            {
                return value;
            }
            // The product is computed in long so that it cannot overflow before the division, and
            // the result is truncated toward zero. Example: 37 ticks converted from 96 to 480 per
            // quarter gives 185. A fromTicksPerQuarter of zero throws unless the two bases are
            // equal.
            int converted = (int)((long)value * (long)(toTicksPerQuarter) / (fromTicksPerQuarter));
            return converted;
        }
        /// <summary>
        /// Calculates notes total duration in ticks based on the sum of 
        /// graphic representation durations. 
        /// Sometimes MusicXml note types are represented as multiple values in top of each other. 
        /// For instance, sixteenth note with a dot can be represented as 5/80, 
        /// while sixteenth+32th note can be represented as 12/80. 
        /// These are in practice same durations, but with different graphical notations.
        /// </summary>
        /// <param name="note">The note.</param>
        /// <param name="divisions">Divisions/quarter that are in use. Must match with the notes metric.</param>
        /// <returns></returns>
        public static int GetTiedNoteLenghtInTicksByGraphicalDurations(this Note note, int divisions)
        {
            int ticks = note.GraphicDuration.ToTicks(divisions);
            while (note.Ties != null)
            {
                // SingleOrDefault throws if a note has more than one Start tie that has a target.
                // A cycle of ties would make this loop run forever.
                Tie tie = note.Ties.SingleOrDefault(t => (t.Type == StartStop.Start && t.TiedNote != null));
                if (tie == null)
                    break;

                ticks += tie.TiedNote.GraphicDuration.ToTicks(divisions);
                note = tie.TiedNote;
            }
            return ticks;
        }

        /// <summary>
        /// Each element has kind-text attribute which can be one of these (<paramref name="chordType" />)
        /// </summary>
        /// <param name="chordType">
        /// MusicXMLUtils.Structure.KindValue  (KindValue of the Harmony objects method Kind.getKind()  from MusicXML 2.0):  
        /// where each of this element can have an optional attribute of kind-text.  
        /// The allowed string value for each element type is at "chordTypeToStringRepresentation" method of FretBoardHarmony.cs. 
        /// </param>
        /// <returns>MusicXML string of given chord <paramref name="chordType" />.</returns>
        public static string GetChordTypeString(this KindValue chordType)
        {
            switch (chordType)
            {
                case KindValue.Augmented: return "aug";
                case KindValue.AugmentedSeventh: return "7#5";
                case KindValue.DiminishedSeventh: return "dim7";
                case KindValue.HalfDiminished: return "m7b5";
                case KindValue.Dominant: return "7";
                case KindValue.DominantNinth: return "9";
                case KindValue.Diminished: return "dim";
                case KindValue.Italian: return "It6";
                case KindValue.French: return "Fr6";
                case KindValue.German: return "Gr6";
                case KindValue.Major: return string.Empty;
                case KindValue.Neapolitan: return "N";
                case KindValue.major11th: return "maj11";
                case KindValue.major13th: return "maj13";
                case KindValue.MajorSeventh: return "maj7";
                case KindValue.MajorSixth: return "6";
                case KindValue.MajorNinth: return "maj9";
                case KindValue.Minor: return "m";
                case KindValue.minor11th: return "m11";
                case KindValue.minor13th: return "m13";
                case KindValue.MinorSeventh: return "m7";
                case KindValue.MinorSixth: return "m6";
                case KindValue.MinorNinth: return "m9";
                case KindValue.MajorMinor: return "m(maj7)";
                case KindValue.dominant11th: return "11";
                case KindValue.dominant13th: return "13";
                case KindValue.Pedal: return "Pedal";
                case KindValue.Power: return "5";
                case KindValue.Other: return string.Empty;
                case KindValue.SuspendedSecond: return "sus2";
                case KindValue.SuspendedFourth: return "sus4";
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates a default empty score (score-partwise).
        /// </summary>
        /// <param name="numMeasures">Number of measures to initialize empty score with.</param>
        /// <param name="ticksPerQuarter">Resolution of scores.</param>
        /// <param name="instrument">Instrument for the first empty part.</param>
        /// <returns>An empty score of score-partwise type.</returns>
        public static Score CreateDefaultEmptyScore(int numMeasures = 4, int ticksPerQuarter = 96, Instrument instrument = Instrument.Guitar)
        {
            var measures = MusicXmlFactory.CreateMeasures(numMeasures).ToList();
            var firstMeasure = measures.First();
            StringTuning tuning = StringTuning.ForInstrument(instrument);
            // Setting the time, key and tab clef in the first measure applies them to every
            // measure that follows.
            var setupAttributes = MusicXmlFactory.CreateFirstMeasureAttributes(ticksPerQuarter, tuning, Clef.CreateTabClef(), new TimeSignature(4, 4), new KeySignature(0, "major"));
            firstMeasure.Add(setupAttributes);
            var metronome = MusicXmlFactory.CreateMetronomeDirection(120f, "1");
            firstMeasure.Add(metronome); // Add tempo explicitly to make sure it is not grabbed from MidiPlayer sound settings ceremonies, and causing difference between grid and MusicXml.

            ScorePartwisePart part = new ScorePartwisePart
            {
                Id = "P1",
                Measure = measures
            };

            ScorePart scorePart = MusicXmlFactory.CreateScorePart(instrument.DisplayString(),1, instrument.DefaultMidiInstrument(), null, null);
            
            return new Score(MusicXmlFactory.CreateScorePartwise("Empty score", part, scorePart)); // Empty
        }

        /// <summary>
        /// Groups notes with harmony events by grouping all notes that occur at the same 
        /// onset time/tick inside their respective measure.
        /// </summary>
        /// <returns>The groups.</returns>
        /// <param name="measure">measure.</param>
        public static List<List<MeasureTickable>> GetNoteAndHarmonyEventGroups(this Measure measure)
        {
            var notes = measure.MeasureElements.Where(x => x.IsNoteWithStringsAndFrets() || x is HarmonyEvent).ToList();
            // Only sounding notes that have string data and harmony events are kept. Rests and
            // notes without string data are left out.
            return GroupWithSameOnsetTicks(notes);
        }

        /// <summary>
        /// Get the array of frets correspoding the string indices on a guitar note type.
        /// </summary>
        /// <param name="notes">The notes.</param>
        /// <returns></returns>
        /// <remarks>Could be optimized: does not need to iterate all notes, but till we have assigned
        /// all possible strings.</remarks>
		public static sbyte[] GetFrets(this List<Note> notes)
        {
			// The array length is the highest string index plus one. Strings that no note uses
			// stay at -1. An empty list throws from Max, and a note without string data throws
			// when its string index is read.
			sbyte[] frets = new sbyte[notes.Max(n => n.StringAndFret.StringIndex) + 1];
            IListExtensions.Fill(frets, (sbyte)-1); // Initialize all to -1
            foreach (var note in notes)
            {
                // Only the first note on each string sets that string's fret, so later notes on
                // the same string are ignored.
                if (frets[note.StringAndFret.StringIndex] < 0)
                {
                  frets[note.StringAndFret.StringIndex] = (sbyte)note.StringAndFret.Fret;
                }
                // The search stops early once every slot holds a fret.
                if (frets.All(f => f != -1))
                {
                    break;
                }
            }

            return frets;
        }

		public static bool IsNoteWithStringsAndFrets(this MeasureTickable measureTickable)
        {
			Note note = measureTickable as Note;
            if (note == null)
            {
                return false;
            }
            if (note.Rest || note.FullMeasureRest)
            {
                return false;
            }
            if (note.StringAndFret == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether there exists any chord diagram elements in the given part.
        /// Either have <see cref="HarmonyEvent"/> or <see cref="ScoreRegion"/>
        /// diagrams.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns><c>true</c> if contains any chord diagram elements, <c>false</c> otherwise.</returns>
        /// <summary>Parses a number written with a dot as decimal separator, whatever the current culture.</summary>
        public static bool TryParseFloat(string text, out float value)
        {
            return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        public static void LogWarning(string format, params object[] args)
        {
            Debug.LogWarning(string.Format(format, args));
        }

        /// <summary>The first tempo change of the first part, in measure order; null when the score has none.</summary>
        public static MusicChangeEvent<Tempo> FindFirstTempoChange(Score score)
        {
            return score.Parts.Count == 0 ? null : score.Parts[0].Measures.SelectMany(measure => measure.TempoChanges).FirstOrDefault();
        }

        public static bool AnyChordDiagramElementsInPart(Part part)
        {
            // The result is true if any measure has a harmony event, or if any region is an
            // arpeggio area with a diagram.
            return part.Measures.Any(elem => elem.MeasureElements.Any(e => e is HarmonyEvent)) ||
                                part.ScoreRegions.Any(r => r.RegionType == ScoreRegionType.ArpeggioAreaWithDiagram);
        }
	}
}
