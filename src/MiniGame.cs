/*
 * Holds shared colors, relative hierarchy paths, enums and plain data types for chord, sheet,
 * quiz, lesson and speed-exercise content, plus static helpers that turn fret positions into MIDI
 * numbers or sheet notes. ChordShape stores frets relative to firstFret, and GetFret, FretToMidi
 * and FretToSheet all use the same shift: firstFret - 1 is added only to fretted strings, and only
 * when firstFret > 1. FretToSheet reads MiniGameMain.syllabus to choose open-string pitches and a
 * clef before building a SheetNotes. NoteToMidi maps a note letter, octave and accidental text to
 * a MIDI number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analysis;
using Evaluation;
using UnityEngine;

public class MiniGame : MonoBehaviour
{
	public static Color		whiteDot = new Color(1f, 1f, 1f, 1f);

	public static Color		whiteString = new Color(1f, 1f, 1f, 0.9f);

	public static Color		redString = new Color(1f, 0f, 0f, 0.3f);

	public static Color		greenString = new Color(0.5f, 0.788f, 0f, 0.9f);

	public static Color		whiteTimer = new Color(1f, 1f, 1f, 1f);

	public static Color		redTimer = new Color(1f, 0f, 0f, 1f);

	public static Color		greenMic = new Color(0.5f, 0.788f, 0f, 1f);

	public static Color		redMic = new Color(0.788f, 0.25f, 0f, 1f);

	public static Color		whiteButtons = new Color(1f, 1f, 1f, 1f);

	public static Color		redButtons = new Color(0.788f, 0.25f, 0f, 1f);

	public static Color		greenButtons = new Color(0.5f, 0.788f, 0f, 1f);

	public static Color		whiteStringNoteTrainer = new Color(1f, 1f, 1f, 0.35f);

	public static Color		correctLickNotification = new Color(0.5f, 0.788f, 0f, 1f);

	public static Color		wrongLickNotification = new Color(0.6f, 0.6f, 0.6f, 1f);

	public static float		redMicValue = 0.075f;

	public static string	pathTop = "../Root/Top";

	public static string	pathBottom = "../Root/Bottom/Root";

	public static string	pathCenter = "../Root/Center";

	public static string	pathLeftTop = "../Root/LeftTop/Root";

	public static string	pathRightTop = "../Root/RightTop/Root";

	public static string	pathRight = "../Root/Right/Root";

	public static string	pathLeft = "../Root/Left/Root";

	public static string	pathRightBottom = "../Root/RightBottom/Root";

	public static string	pathLeftBottom = "../Root/LeftBottom/Root";

	/// <summary>
	/// None is pinned at -1, so the first real value, CorrectAnswer, is 0.
	/// </summary>
	public enum AudioFile
	{
		None = -1,
		CorrectAnswer,
		WrongAnswer
	}

	/// <summary>
	/// None is -1 here as well, so Combo is 0.
	/// </summary>
	public enum GameMode
	{
		None = -1,
		Combo,
		Practice,
		Once,
		Round
	}

	public enum Content
	{
		None,
		Chord_Quiz,
		Chord_Tap,
		Chord_Hearing,
		Chord_Play,
		Lick_Play,
		Temp,
		Scale_Tap,
		Question_Quiz,
		Bend_Play
	}

	public struct ChordShape
	{
		public string name;

		public string displayName;

		public int firstFret;

		/// <summary>
		/// Holds one entry per string: -1 is muted, 0 is open, and any other value is relative to
		/// firstFret, as GetFret reads it.
		/// </summary>
		public int[] strings;

		public bool barre;

		public bool isOneString;

		public ChordShape(string name, string displayName, int firstFret, List<int> strings, bool barre = false, bool isOneString = false)
		{
			this.name = name;
			this.displayName = displayName;
			this.firstFret = firstFret;
			this.barre = barre;
			this.isOneString = isOneString;
			// Copies the list into an array, so later changes to the caller's list do not reach
			// the shape.
			this.strings = strings.ToArray();
		}

		/// <summary>
		/// Copies this into a local because a lambda inside a struct cannot capture this. It always
		/// reads six strings, so a shape with fewer entries throws IndexOutOfRangeException.
		/// </summary>
		public sbyte[] GetFrets()
		{
			ChordShape shape = this;
			return Enumerable.Range(0, 6).Select((int stringIndex) => shape.GetFret(stringIndex)).ToArray<sbyte>();
		}

		/// <summary>
		/// Muted (-1) and open (0) strings pass through unchanged. So does any fret when firstFret
		/// is 0 or 1. Otherwise firstFret - 1 is added: with firstFret 5, a stored 2 becomes 2 + 4
		/// = 6.
		/// </summary>
		public sbyte GetFret(int stringIndex)
		{
			sbyte fret = (sbyte)this.strings[stringIndex];
			if (fret == -1 || fret == 0)
			{
				return fret;
			}
			if (this.firstFret <= 1)
			{
				return fret;
			}
			return (sbyte)((int)fret + (this.firstFret - 1));
		}
	}

	public struct SheetNotes
	{
		public string name;

		public string displayName;

		public string clef;

		public MiniGame.SheetNote[] notes;

		public bool isShowLength;

		public int[] fingers;

		public SheetNotes(string name, string displayName, string clef, List<MiniGame.SheetNote> notes, bool isShowLength, List<int> fingers)
		{
			this.name = name;
			this.displayName = displayName;
			this.clef = clef;
			this.notes = notes.ToArray();
			this.isShowLength = isShowLength;
			// A null fingers list becomes an empty array, so readers never see null here.
			this.fingers = (fingers != null) ? fingers.ToArray() : new int[0];
		}
	}

	public struct SheetNote
	{
		public string name;

		public int octave;

		public string extra;

		public int length;

		public SheetNote(string name, int octave, string extra, int length)
		{
			this.name = name;
			this.octave = octave;
			this.extra = extra;
			this.length = length;
		}
	}

	public struct QuestionInfo
	{
		public string question;

		public string info;

		public QuestionInfo(string question, string info)
		{
			this.question = question;
			this.info = info;
		}
	}

	public struct TutorialInfo
	{
		public string title;

		public string text;

		public string video;

		public TutorialInfo(string title, string text, string video)
		{
			this.title = title;
			this.text = text;
			this.video = video;
		}
	}

	public struct StarThresholds
	{
		public int star1;

		public int star2;

		public int star3;

		public int starGold;

		public int minSpeed;

		public int maxSpeed;

		public StarThresholds(int star1, int star2, int star3, int starGold, int minSpeed, int maxSpeed)
		{
			this.star1 = star1;
			this.star2 = star2;
			this.star3 = star3;
			this.starGold = starGold;
			this.minSpeed = minSpeed;
			this.maxSpeed = maxSpeed;
		}
	}

	public struct AudioCue
	{
		public MiniGame.AudioFile audioFile;

		public float delay;

		public AudioCue(MiniGame.AudioFile audioFile, float delay)
		{
			this.audioFile = audioFile;
			this.delay = delay;
		}
	}

	public struct ChordNameChoice
	{
		public string correctName;

		public List<string> displayNames;

		public ChordNameChoice(string correctName, List<string> displayNames)
		{
			this.correctName = correctName;
			this.displayNames = displayNames;
		}
	}

	public class GameState
	{
		public bool unlimitedTime;

		public float currentTime = 1f;

		public int correctAnswers;

		public int wrongAnswers;

		public bool reachedEnd;

		public bool withoutStars = true;

		public int star1_Conditions;

		public int star2_Conditions = 1;

		public int star3_Conditions = 2;

		public int starG_Conditions = 3;
	}

	public struct ChordLesson
	{
		public string title;

		public string text;

		public int times;

		public string videoLink;

		public List<string> chordNames;

		public ChordLesson(string title, string text, int times, string videoLink, List<string> chordNames)
		{
			this.title = title;
			this.text = text;
			this.times = times;
			this.videoLink = videoLink;
			// Makes a new list so the lesson keeps its own copy. A null chordNames throws.
			this.chordNames = new List<string>(chordNames);
		}
	}

	public struct QuizQuestion
	{
		public string questionText;

		public string questionLink;

		public string additionalInfo;

		public List<string> answers;

		public QuizQuestion(string questionText, string questionLink, string answer1, string answer2, string answer3, string answer4, string additionalInfo)
		{
			this.questionText = questionText;
			this.questionLink = questionLink;
			this.additionalInfo = additionalInfo;
			this.answers = new List<string>();
			this.answers.Add(answer1);
			this.answers.Add(answer2);
			// The first two answers are always added, even when empty. The third and fourth are
			// added only if non-empty, so the list holds two to four entries in the order given.
			if (!string.IsNullOrEmpty(answer3))
			{
				this.answers.Add(answer3);
			}
			if (!string.IsNullOrEmpty(answer4))
			{
				this.answers.Add(answer4);
			}
		}
	}

	public class SpeedExercise
	{
		public bool show;

		public string title;

		public string text;

		public string video;

		public int min;

		public int max;

		public int target;

		public int step;

		public int repeat;

		public int stars;

		public bool stepMode;

		public SpeedExercise(bool show, string title, string text, int min, int max, int target, int step, int repeat, string video, bool stepMode)
		{
			this.show = show;
			this.title = title;
			this.text = text;
			this.min = min;
			this.max = max;
			this.target = target;
			this.step = step;
			this.repeat = repeat;
			this.video = video;
			this.stepMode = stepMode;
			// Every new exercise starts with zero stars, whatever the other arguments are.
			this.stars = 0;
		}
	}

	/// <summary>
	/// Uses the same offset rule as ChordShape.GetFret. With firstFret 3 and fret 2 the result is
	/// open note + 3 + 2 - 1, which is open note + 4. Open strings (fret 0) give the open note
	/// itself. Open-string notes come from the current profile's instrument.
	/// </summary>
	public static int FretToMidi(int stringIndex, int fret, int firstFret)
	{
		sbyte[] standardOpenStringNotes = InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);
		if (firstFret > 1 && fret != 0)
		{
			return (int)standardOpenStringNotes[stringIndex] + firstFret + fret - 1;
		}
		return (int)standardOpenStringNotes[stringIndex] + fret;
	}

	/// <summary>
	/// Letters map to semitones above C. Any unknown letter counts as C, and the letter is matched
	/// without regard to case.
	/// </summary>
	public static int NoteToMidi(string name, int octave, string accidental)
	{
		int midi;
		switch (name.ToLower())
		{
		case "c":
			midi = 0;
			break;
		case "d":
			midi = 2;
			break;
		case "e":
			midi = 4;
			break;
		case "f":
			midi = 5;
			break;
		case "g":
			midi = 7;
			break;
		case "a":
			midi = 9;
			break;
		case "b":
			midi = 11;
			break;
		default:
			midi = 0;
			break;
		}
		// (octave + 1) * 12 makes c with octave 4 come out as 60. For a with octave 4 the result
		// is 5 * 12 + 9 = 69.
		midi = (octave + 1) * 12 + midi;
		// Only the first character picks the direction, but the whole length sets the size: "#"
		// adds 1, "bb" subtracts 2. A string starting with anything else is ignored. A null
		// accidental throws.
		if (accidental.Length >= 1)
		{
			if (accidental[0] == '#')
			{
				midi += accidental.Length;
			}
			else if (accidental[0] == 'b')
			{
				midi -= accidental.Length;
			}
		}
		return midi;
	}

	/// <summary>
	/// Per-string open pitch classes (semitones above C, as in NoteToMidi) and octaves are chosen
	/// by syllabus. For any instrument other than Bass, Ukulele or Guitar the arrays stay empty and
	/// the clef is empty. In that case any non-muted fret throws on indexing.
	/// </summary>
	public static MiniGame.SheetNotes FretToSheet(string name, string displayName, int firstFret, int[] frets)
	{
		int[] openNotes = new int[0];
		int[] openOctaves = new int[0];
		string clef = string.Empty;
		Instrument syllabus = MiniGameMain.syllabus;
		// Bass gets the "f" clef. Ukulele and Guitar get "g".
		if (syllabus != Instrument.Bass)
		{
			if (syllabus != Instrument.Ukulele)
			{
				if (syllabus == Instrument.Guitar)
				{
					openNotes = new int[]
					{
						4,
						11,
						7,
						2,
						9,
						4
					};
					openOctaves = new int[]
					{
						5,
						4,
						4,
						4,
						3,
						3
					};
					clef = "g";
				}
			}
			else
			{
				openNotes = new int[]
				{
					9,
					4,
					0,
					7
				};
				openOctaves = new int[]
				{
					4,
					4,
					4,
					4
				};
				clef = "g";
			}
		}
		else
		{
			openNotes = new int[]
			{
				7,
				2,
				9,
				4
			};
			openOctaves = new int[]
			{
				2,
				2,
				1,
				1
			};
			clef = "f";
		}
		int semitonesPerOctave = 12;
		List<MiniGame.SheetNote> notes = new List<MiniGame.SheetNote>();
		// Entries are matched to strings by index, so frets must not be longer than the chosen
		// openNotes array. Muted strings (-1) produce no note.
		for (int i = 0; i < frets.Length; i++)
		{
			if (frets[i] != -1)
			{
				int offset = 0;
				// Same shift as GetFret: only fretted strings on a shape starting above fret 1 get
				// firstFret - 1 added.
				if (firstFret > 1 && frets[i] != 0)
				{
					offset = firstFret - 1;
				}
				// Integer division carries whole octaves. For Guitar string 0 at fret 10 with
				// firstFret 1, note is 4 + 10 = 14, octave is 5 + 1 = 6, and the pitch class is 2.
				int note = openNotes[i] + frets[i] + offset;
				int octave = openOctaves[i] + note / semitonesPerOctave;
				note %= semitonesPerOctave;
				// The first character of the NoteNames entry becomes the letter. The second
				// character, if there is one, becomes the accidental. Length is always 0.
				notes.Add(new MiniGame.SheetNote(NoteNames.noteNamesCommon[note][0].ToString(), octave, (NoteNames.noteNamesCommon[note].Length > 1) ? NoteNames.noteNamesCommon[note][1].ToString() : string.Empty, 0));
			}
		}
		// Results never show lengths and carry no fingering; the null fingers list becomes an
		// empty array in the constructor.
		return new MiniGame.SheetNotes(name, displayName, clef, notes, false, null);
	}

	private static Dictionary<string, int> bop;
}
