using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Evaluation;
using PhoneGuitarTab.Tablature.GuitarPro;
using System.Runtime.InteropServices;

namespace Evaluation
{
	/// <summary>
	/// Wrapper for the native fingering estimator.
	/// </summary>
	internal class FingeringEstimator : NativeWrapper
    {
		/// <summary>
		/// Note fingering structure to access parameters within the native code.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct note
		{
			public int noteId;
			public int pitch;
			public int stringNum;
			public int fretNum;
			public int fingering;
			public HandEnumeration hand;
			[MarshalAs(UnmanagedType.U1)] public bool legato;
			[MarshalAs(UnmanagedType.U1)] public bool slide;
			[MarshalAs(UnmanagedType.U1)] public bool rightHandTap;
			public byte bendValue;
			[MarshalAs(UnmanagedType.U1)] public bool prevNoteOnTheSameStringIsPlayedOpen;
			public int start;
			public int duration;
			public float onsetInSec;
			public float offsetInSec;
			public float durOfBeatInSec;
			public int voice;
		};

		/// <summary>
		/// The hand enumeration for specifying which hand fretted which note.
		/// </summary>
		private enum HandEnumeration
		{
			undefined = 0,
			left = 1,
			right = 2
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FingeringEstimator"/> class.
		/// </summary>
		/// <param name="instrument">Instrument.</param>
		/// <param name="stringCount">The number of strings in the instrument.</param>
		/// <param name="checkForHumanAnnotation">Human annotation of fingering</param>
		public FingeringEstimator(Instrument instrument, int stringCount, bool checkForHumanAnnotation) : 
		base(FingeringEstimatorInit(), new GCHandle[0])
		{
			m_instrument = instrument;
			// The flag is set only for instruments with fewer than six strings and when annotation
			// checking was requested; it is passed unchanged to the native compute call.
			m_isComplicated = (stringCount < 6 && checkForHumanAnnotation);
			m_isHumanAnnotationEnabled = false;	// disabled. The annotation data is inconsitent with the
												// expected pitch values due to human error.
			if (m_isHumanAnnotationEnabled) { Debug.LogWarning("Ignoring human-annotated fingering. Are you sure you want that?"); }
		}
		
		/// <summary>
		/// Computes the raw-estimate of the fingering solution for the evaluated music score data
		/// and writes the result back into it.
		/// </summary>
		/// <param name="musicScoreData">Evaluated music score data</param>
		public void ExecuteFingeringSolver (List<ExerciseEventBase> musicScoreData)
		{
					
			// The order is required: the native bag is cleared, filled, solved and only then
			// queried. Queries use the note ids assigned while adding.
			ClearBagOfNotes ();
			AddMusicScoreDataIntoFingeringEstimator (musicScoreData);
			ComputeFingering ();
			WriteFingerAssignmentsIntoMusicScoreData (musicScoreData);
		}
	
		#region Private methods

		/// <summary>
		/// Add the evaluated music score data into the fingering estimator for computation.
		/// </summary>
		/// <param name="scoreSections">Evaluated music score data</param>
		private void AddMusicScoreDataIntoFingeringEstimator(List<ExerciseEventBase> scoreSections)
		{
			note n;
			// One struct is reused for every note. Fields never assigned here (legato, slide, bend
			// and so on) stay at their defaults of false or 0.
			n = new note();
			// Note ids start at 1 and increase by one per added note across all sections and
			// hands. The write-back pass counts the same way, so both passes must visit notes in
			// the same order.
			int newNoteId = 1;
			int startRightHand = 0, startLeftHand = 0;
			m_hasTremolo = false;
			m_hasTrill = false;

			DetermineNumberOfStaves (scoreSections);

			foreach (ExerciseEventBase scoreSection in scoreSections)
			{
				AddScoreSectionNotes(scoreSection, ref n, ref newNoteId, ref startRightHand, ref startLeftHand);
			}
		}

		/// <summary>
		/// Adds the notes of one score section into the fingering estimator, one hand at a time.
		/// </summary>
		/// <param name="scoreSection">Evaluated score section</param>
		/// <param name="n">Note structure reused for each added note</param>
		/// <param name="newNoteId">Identifier of the next added note</param>
		/// <param name="startRightHand">Start pointer of the right hand</param>
		/// <param name="startLeftHand">Start pointer of the left hand</param>
		private void AddScoreSectionNotes(ExerciseEventBase scoreSection, ref note n, ref int newNoteId, ref int startRightHand, ref int startLeftHand)
		{
			TimeSpan[] durationsPerNote = scoreSection.durationsPerNote;
			float sectionStartInSec = (float)scoreSection.time.Start.TotalSeconds;
			ReadOnlyCollection<MusicScore.Note> notelist = scoreSection.ScoreReference.AllNotes;
			// Notes are added hand by hand: all left-hand notes of a section first, then, for
			// piano, all right-hand notes.
			for (byte handIndex = 0; handIndex < GetHandCount(m_instrument); handIndex++)
			{
				HandEnumeration currentHand = handIndex == 0 ? HandEnumeration.left : HandEnumeration.right;
				bool noteAdded = false;
				for (int noteIndex = 0; noteIndex < notelist.Count; noteIndex++)
				{
					HandEnumeration noteHand = DecideHandEnumeration(notelist[noteIndex].Voice, m_instrument);
					if (IsNoteSkipped(notelist, noteIndex, currentHand, noteHand))
					{
						continue;
					}

					n.pitch = InvertPitch((int)(notelist[noteIndex].NotePitch.GetRoundedMidiPitch()), false);

					MusicScore.StringAndFret sAndF = notelist[noteIndex].StringAndFret;
					// assign a default value for a muted note without any string & fret assignments
					n.fretNum = sAndF != null && !sAndF.IsMuted ? sAndF.Fret : -1;
					n.stringNum = sAndF != null ? sAndF.StringIndex + 1 : -1;
					n.start = noteHand == HandEnumeration.right ? startRightHand : startLeftHand;
					// The onset is the section start, so every note in a section gets the same
					// onset.
					n.onsetInSec = sectionStartInSec;
					n.offsetInSec = GetOffsetInSeconds(notelist, noteIndex, durationsPerNote, sectionStartInSec);
					n.noteId = newNoteId;
					n.voice = notelist[noteIndex].Voice;
					n.hand = noteHand;
					MusicScore.Fingering finger = notelist[noteIndex].Finger ?? MusicScore.Fingering.Undefined;
					n.fingering = ConvertFingeringToFinger((int)finger, m_instrument, m_isHumanAnnotationEnabled);
					AddNote(n);
					newNoteId++;
					noteAdded = true;
				}

				// update the start pointer of the hand
				if (noteAdded)
				{
					if (currentHand == HandEnumeration.right)
					{
						startRightHand++;
					} else if (currentHand == HandEnumeration.left)
					{
						startLeftHand++;
					}
				}
			}
		}

		/// <summary>
		/// Determines the number of staves in the whole score and the share of notes
		/// at or above middle C (midi pitch 60).
		/// </summary>
		private void DetermineNumberOfStaves (List<ExerciseEventBase> scores)
		{
			m_uniqueStaffNumber = 1;
			m_upperStaffLowThreshold = 0f;
			int staffCount = 1;
			int totalNumberOfNotes = 0;
			int highPitchCount = 0;
			
			foreach (ExerciseEventBase scoreSection in scores)
			{
				ExerciseEventBase.ScoreData scoreData = scoreSection.ScoreReference;
				ReadOnlyCollection<MusicScore.Note> notelist = scoreData.AllNotes;
				// previousStaff restarts at 0 for every section, and the first note of each
				// section is never compared, so only a staff change inside a section is counted.
				int previousStaff = 0;
				int staffCurrentValue = 0;
				int pitch = 0;
				for (int noteIndex = 0; noteIndex < notelist.Count; noteIndex++)
				{
					staffCurrentValue = notelist[noteIndex].Staff;
					if (noteIndex > 0 && staffCount == 1 && staffCurrentValue != previousStaff)
					{
						staffCount++;
					}
					previousStaff = staffCurrentValue;

					pitch = notelist[noteIndex].NotePitch.GetRoundedMidiPitch();
					if(pitch >= 60) { highPitchCount++; }
					totalNumberOfNotes++;
				}

				// Once two staves are found, scanning stops; the high-pitch share then covers only
				// the sections read so far.
				if(staffCount > 1)
				{
					if(staffCount > 2)
					{
						Debug.LogWarning("More than two staves found in the input notation. Can not generate fingering.");
					}
					else if (staffCount == 2)
					{
						// found the number of staffs - overall value needn't to be analyzed anymore
						break;
					}
				}
			}
			// This is the share of notes with MIDI pitch 60 or higher, e.g. 30 of 40 notes gives
			// 0.75.
			m_upperStaffLowThreshold = (float)highPitchCount / (float)totalNumberOfNotes;
			m_uniqueStaffNumber = staffCount;
		}

		/// <summary>
		/// Clears the bag of notes in preparation for the next fingering computation.
		/// </summary>
		private void ClearBagOfNotes()
		{
			FingeringEstimatorClearBagOfNotes(NativeHandle);
		}

		/// <summary>
		/// Adds a note into the fingering estimator.
		/// </summary>
		/// <param name="n">Note.</param>
		private void AddNote(note n)
		{
			FingeringEstimatorAddNote(NativeHandle, n);
		}

		/// <summary>
		/// Computes the fingering.
		/// </summary>
		private void ComputeFingering()
		{
			FingeringEstimatorComputeFingering(NativeHandle, m_instrument, m_isComplicated);
		}

		/// <summary>
		/// Gets the fingering estimate for the note at selected index.
		/// </summary>
		/// <returns>The fingering estimate.</returns>
		/// <param name="noteIndex">Note index.</param>
		private Fingering GetFingeringEstimate(int noteIndex)
		{
			return FingeringEstimatorGetEstimate(NativeHandle, noteIndex);
		}

		/// <summary>
		/// Writes the finger assignments into the evaluated music score data.
		/// </summary>
		/// <param name="scores">Music score data</param>
		private void WriteFingerAssignmentsIntoMusicScoreData(List<ExerciseEventBase> scores)
		{
			int initialIndexToNoteId = 1;
			for (int sectionIndex = 0; sectionIndex < scores.Count; sectionIndex++)
			{
				ExerciseEventBase scoreSection = scores[sectionIndex];
                WriteFingerAsssignmentsIntoMusicScoreSection(scoreSection.ScoreReference, ref scoreSection, ref initialIndexToNoteId);
			}
		}

		/// <summary>
		/// Writes the finger assignments into the evaluated music score section.
		/// </summary>
		/// <param name="scoreData">Score of the section</param>
		/// <param name="scoreSection">Music score data</param>
		/// <param name="initialIndexToNoteId">Initial index to note identifier</param>
		private void WriteFingerAsssignmentsIntoMusicScoreSection(ExerciseEventBase.ScoreData scoreData, ref ExerciseEventBase scoreSection, ref int initialIndexToNoteId)
		{
			// This traversal must skip exactly the notes that AddScoreSectionNotes skipped and in
			// the same order; otherwise initialIndexToNoteId points at the estimate of a different
			// note.
			ReadOnlyCollection<MusicScore.Note> notelist = scoreData.AllNotes;
			for (byte handIndex = 0; handIndex < GetHandCount(m_instrument); handIndex++)
			{
				HandEnumeration currentHand = handIndex == 0 ? HandEnumeration.left : HandEnumeration.right;
				for (int noteIndex = 0; noteIndex < notelist.Count; noteIndex++)
				{
					HandEnumeration noteHand = DecideHandEnumeration(notelist[noteIndex].Voice, m_instrument);
					if (IsNoteSkipped(notelist, noteIndex, currentHand, noteHand))
					{
						continue;
					}

					MusicScore.StringAndFret sAndF = notelist[noteIndex].StringAndFret;
					// A fretted, unmuted note stores its finger by string index; any other note
					// stores it by note index, and only when that index lies within fingers.
					if (sAndF != null && !sAndF.IsMuted)
					{
						scoreSection.fingers [sAndF.StringIndex] = (sbyte)(int) GetFingeringEstimate(initialIndexToNoteId);
					} else
					{
						if(noteIndex < scoreSection.fingers.Length)
							scoreSection.fingers [noteIndex] = EncodeFingeringSolutionByName(GetFingeringEstimate(initialIndexToNoteId), currentHand);
						
						// Only notes without a usable string and fret get their score finger
						// overwritten with the estimate.
						notelist[noteIndex].Finger = ConvertFingerToEncodeOriginalSolution(GetFingeringEstimate(initialIndexToNoteId));
					}
					++initialIndexToNoteId;
				}
			}
		}

		/// <summary>
		/// Encodes the fingering solution into byte representation. Different representation is returned based on 
		/// the hand used to fret the note. Right hand values are offset by 5.
		/// Undefined and tied fingerings are encoded as -1.
		/// </summary>
		/// <returns>The fingering number.</returns>
		/// <param name="curFinger">Fingering.</param>
		/// <param name="handEnum">Hand enum.</param>
		private static sbyte EncodeFingeringSolutionByName(Fingering curFinger, HandEnumeration handEnum)
		{
			if (curFinger == Fingering.Tied || curFinger == Fingering.Undefined) {
				return -1;
			}

			// Right-hand fingers are shifted by 5 so both hands share one signed byte, e.g. finger
			// 2 on the right hand is stored as 7.
			return handEnum == HandEnumeration.right ? (sbyte)((int)curFinger + 5) : (sbyte)(int)curFinger;
		}
		
		/// <summary>
		/// Converts a fingering estimate to the corresponding finger enumeration of the music score.
		/// </summary>
		/// <returns>The fingering.</returns>
		/// <param name="currentHand">Fingering representation</param>
		private static MusicScore.Fingering ConvertFingerToEncodeOriginalSolution(Fingering currentHand)
		{
			// The shift by 2 maps raw values -2 and -1 to Undefined and 0 to 4 to Thumb through
			// Pinkie; anything else is logged and treated as Undefined.
			switch ((int)currentHand + 2) {
			case 0:
			case 1:
				return MusicScore.Fingering.Undefined;
			case 2:
				return MusicScore.Fingering.Thumb;
			case 3:
				return MusicScore.Fingering.Index;
			case 4:
				return MusicScore.Fingering.Middle;
			case 5:
				return MusicScore.Fingering.Ring;
			case 6:
				return MusicScore.Fingering.Pinkie;
			default:
				Debug.LogError ("Something went wrong when checking for fingering info a supposedly unaccessable part of the code was reatched. ");
				return MusicScore.Fingering.Undefined;
			}
		}

		/// <summary>
		/// Releases memory allocated for using the fingering estimator.
		/// </summary>
		override protected void NativeDispose ()
		{
			FingeringEstimatorDestroy(NativeHandle);
		}

		/// <summary>
		/// Converts a fingering annotation of the score into the value passed to the native estimator.
		/// </summary>
		/// <returns>The converted fingering.</returns>
		/// <param name="fingerEstimate">Fingering annotation</param>
		/// <param name="instrument">Instrument</param>
		/// <param name="isHumanAnnotationEnabled">When not set, annotations are ignored</param>
		private static int ConvertFingeringToFinger(int fingerEstimate, Instrument instrument, bool isHumanAnnotationEnabled = false)
		{
			if (!isHumanAnnotationEnabled)
				return -1;

			switch (instrument)
			{
			case Instrument.Guitar:
			case Instrument.Ukulele:
			case Instrument.Bass:
				// For fretted instruments a value of -2 throws, and any other value of 0 or less
				// is sent as -1 (no annotation).
				if (fingerEstimate == -2)
				{
					throw new ArgumentException("Unsupported fingering encoding.");
				}
				return fingerEstimate <= 0 ? -1 : fingerEstimate;
			case Instrument.Piano:
				// Piano annotations are shifted up by one, e.g. 0 becomes 1; negative values
				// become -1.
				return fingerEstimate < 0 ? -1 : fingerEstimate + 1;
			case Instrument.Voice:
			case Instrument.Cello:
				Debug.LogError ("Unsupported instrument for fingering estimation");
				return -2;
			default:
				Debug.LogError ("Something went wrong when checking for fingering info a supposedly unaccessable part of the code was reatched. ");
				return -2;
			}
		}

		/// <summary>
		/// Gets the number of hands the instrument is played with.
		/// </summary>
		/// <returns>The hand count.</returns>
		/// <param name="instrument">Instrument</param>
		private static int GetHandCount(Instrument instrument)
		{
			// Only piano uses two hands, so the per-hand loops run once for every other
			// instrument.
			return instrument == Instrument.Piano ? 2 : 1;
		}

		/// <summary>
		/// Determines whether the note is skipped: it belongs to the other hand, is a rest or does not start a tie.
		/// </summary>
		private static bool IsNoteSkipped(IList<MusicScore.Note> notelist, int noteIndex, HandEnumeration currentHand, HandEnumeration noteHand)
		{
			return currentHand != noteHand || notelist[noteIndex].Rest || !notelist[noteIndex].IsOnsettingNoteByTies();
		}

		/// <summary>
		/// Decides which hand plays a note of the given voice.
		/// </summary>
		/// <returns>The hand enumeration.</returns>
		/// <param name="voice">Voice of the note</param>
		/// <param name="instrument">Instrument</param>
		private HandEnumeration DecideHandEnumeration(int voice, Instrument instrument)
		{
			if (instrument == Instrument.Piano)
			{
				// With a single staff, every piano note goes to one hand: right when at least half
				// the notes are at or above MIDI 60, otherwise left.
				if (m_uniqueStaffNumber == 1)
				{
					return m_upperStaffLowThreshold >= 0.5 ? HandEnumeration.right : HandEnumeration.left;
				}
				// With two staves, voices below 5 go to the right hand and the rest to the left.
				return voice < 5 ? HandEnumeration.right : HandEnumeration.left;
			}
			if (instrument == Instrument.Guitar ||
				instrument == Instrument.Ukulele ||
				instrument == Instrument.Bass)
			{
				return HandEnumeration.left;
			}
			
			Debug.LogError ("Something went wrong when checking for fingering info a supposedly unaccessable part of the code was reatched. ");
			return HandEnumeration.left;
		}

		/// <summary>
		/// Gets the offset of a note in seconds.
		/// </summary>
		/// <returns>The offset in seconds.</returns>
		/// <param name="notelist">Notes of the section</param>
		/// <param name="noteIndex">Index of the note</param>
		/// <param name="durationsPerNote">Durations of the notes</param>
		/// <param name="onsetInSec">Onset in seconds</param>
		private static float GetOffsetInSeconds(IList<MusicScore.Note> notelist, int noteIndex, TimeSpan[] durationsPerNote, float onsetInSec)
		{
			bool invalidIndexNote = noteIndex >= durationsPerNote.Length;
			MusicScore.StringAndFret snf = notelist[noteIndex].StringAndFret;

			// A note with a string assignment looks up its duration by string index, not note
			// index.
			if (snf != null)
			{
				if(!snf.IsMuted && !invalidIndexNote)
				{
					int stringIdTrue = snf.StringIndex;
					return onsetInSec + (float)durationsPerNote[stringIdTrue].TotalSeconds;
				}
				// The 0.75 fallback is returned as an absolute time, not added to the onset.
				return 0.75f;
			}
			if(!invalidIndexNote)
			{
				return onsetInSec + (float)durationsPerNote[noteIndex].TotalSeconds;
			}
			return 0.75f;
		}

		/// <summary>
		/// Convert a pitch by removing or adding a specified octave alteration.
		/// </summary>
		/// <returns>The translated pitch</returns>
		/// <param name="pitch">Pitch to transform</param>
		/// <param name="isSmallGuitar">If set to <c>true</c> the inverse conversion is made</param>
		private static int InvertPitch(int pitch, bool isSmallGuitar = false)
		{
			int mod = 12; // the regular modulo for a music score pitch in MIDI
			int baseTranslate = 14;
			int pitchShift = 1;

			if(isSmallGuitar)
			{
				mod = 14;
				baseTranslate = 12;
				pitchShift = -1;
			}
			
			// By default each 12-step octave maps onto 14 steps, and steps 5 and above move up by
			// one. Example: 64 gives 5*14+4 = 74, and 67 gives 5*14+8 = 78.
			int pitchModulo = pitch % mod;
			int pitchTranslate = pitch / mod;
			 
			if(pitchModulo >= 5)
			{
				pitchModulo += pitchShift;
			}
			
			return pitchTranslate * baseTranslate + pitchModulo;
		}
		
		#endregion

        #region P/Invoke wrappers for native functions

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorInit")]
        private static extern UIntPtr FingeringEstimatorInit();

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorDestroy")]
        private static extern void FingeringEstimatorDestroy(UIntPtr handle);

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorComputeFingering")]
        private static extern void FingeringEstimatorComputeFingering(
            UIntPtr handle,
			Instrument instrument,
            bool is_complicated
        );

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorClearBagOfNotes")]
        private static extern void FingeringEstimatorClearBagOfNotes(
            UIntPtr handle
        );

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorAddNote")]
        private static extern void FingeringEstimatorAddNote(
            UIntPtr handle,
            note n);

        [DllImport("PrivarenDSP", EntryPoint = "FingeringEstimatorGetEstimate")]
        private static extern Fingering FingeringEstimatorGetEstimate(
            UIntPtr handle,
            int index
        );
		#endregion

		#region Fields
		// Specification at hand
		internal Instrument m_instrument;

		// set for instruments with fewer than six strings when human annotation is checked
		[MarshalAs(UnmanagedType.U1)]
		internal bool m_isComplicated;
		
		// indicates whether the human annotation is used
		internal bool m_isHumanAnnotationEnabled;

		internal bool m_hasTremolo;
		internal bool m_hasTrill;

		// amount of staffs within the score, i.e. [1, 2]
		internal int m_uniqueStaffNumber;

		// share of notes at or above middle C, used to pick the hand when there is only one staff
		internal float m_upperStaffLowThreshold;
		#endregion

	}

}
