/*
 * Holds shared display colours, layout path strings, the data structs and enums for quiz and chord
 * tasks, and helpers that turn strings, frets and note names into note numbers. UpdateColors
 * rebuilds the string colours from Theme, and the static constructor runs it once. The fret
 * helpers use one rule: any fretted (non-zero) entry moves up by firstFret - 1 when the window
 * starts above fret 1. ConvertChordStringFromServer applies that rule to a server fret array and
 * packs the resulting notes into a CopyQuizQuestion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

public static class ArgsName
{
    public static readonly Color whiteString = new Color(1f, 1f, 1f, 0.9f);
    public static readonly Color whiteStringNoteTrainer = new Color(1f, 1f, 1f, 0.35f);
    public static Color redString;
    public static Color greenString;
    public static Color greenColor;
    public static Color redColor;
    public static float redMicValue = 0.001f;
    public static string pathTop = "../Root/Top";
    public static string pathBottom = "../Root/Bottom/Root";
    public static string pathCenter = "../Root/Center";
    public static string pathLeftTop = "../Root/LeftTop/Root";
    public static string pathRightTop = "../Root/RightTop/Root";
    public static string pathRight = "../Root/Right/Root";
    public static string pathLeft = "../Root/Left/Root";
    public static string pathRightBottom = "../Root/RightBottom/Root";
    public static string pathLeftBottom = "../Root/LeftBottom/Root";
    private static Dictionary<string, int> limitLoadDictionary;

    /// <summary>
    /// Runs once before first use. The derived string colours follow Theme only when
    /// UpdateColors is called again.
    /// </summary>
    static ArgsName()
    {
        UpdateColors();
    }

    /// <summary>
    /// Copies the RGB of the current Theme colours but fixes alpha: 0.9 for greenString and 0.3 for
    /// redString. greenColor and redColor keep Theme's own alpha.
    /// </summary>
    public static void UpdateColors()
    {
        greenColor = Theme.Green;
        greenString = new Color(greenColor.r, greenColor.g, greenColor.b, 0.9f);
        redColor = Theme.Red;
        redString = new Color(redColor.r, redColor.g, redColor.b, 0.3f);
    }

    public static bool IsLabMode(this GameMode gameMode)
    {
        return gameMode == GameMode.SongOverview || gameMode == GameMode.ChordChart;
    }

    public static bool IsChallengeMode(this GameMode gameMode)
    {
        return gameMode == GameMode.ActionTask;
    }

    /// <summary>
    /// Gives the same answer as IsChallengeMode, so both are true only for ActionTask.
    /// </summary>
    public static bool IsNeedHideFunckyLetters(this GameMode gameMode)
    {
        return gameMode == GameMode.ActionTask;
    }

    /// <summary>
    /// Adds the fret to the current instrument's open-string note for stringNumber. Open strings
    /// (fret 0) are never shifted. Example: open note n, firstFret 5, fret 2 gives n + 5 + 2 - 1 =
    /// n + 6. stringNumber must be a valid index into the returned array.
    /// </summary>
    public static int GetNoteFromTuningForCurrentScene(int stringNumber, int fretNumber, int firstFret)
    {
        sbyte[] nes = ProfileManager.CurrentInstrument.GetStandardOpenStringNotes();
        if (firstFret > 1 && fretNumber != 0)
        {
            return nes[stringNumber] + firstFret + fretNumber - 1;
        }
        else
        {
            return nes[stringNumber] + fretNumber;
        }
    }

    /// <summary>
    /// Builds a number of the form (octave + 1) * 12 + letter offset. Each leading '#' or lowercase
    /// 'b' in extra moves it by the length of extra. Example: "D", 4, "#" gives 5 * 12 + 2 + 1 =
    /// 63, and "c", 4, "" gives 60. correctName and extra must not be null.
    /// </summary>
    public static int GetNoteNumberFromNoteName(string correctName, int octave, string extra)
    {
        int noteNumber = 0;
        // Matching ignores case. A letter outside a to g falls through with noteNumber 0, so it
        // counts like "c".
        switch (correctName.ToLower())
        {
            case "c":
                {
                    noteNumber = 0;
                    break;
                }
            case "d":
                {
                    noteNumber = 2;
                    break;
                }
            case "e":
                {
                    noteNumber = 4;
                    break;
                }
            case "f":
                {
                    noteNumber = 5;
                    break;
                }
            case "g":
                {
                    noteNumber = 7;
                    break;
                }
            case "a":
                {
                    noteNumber = 9;
                    break;
                }
            case "b":
                {
                    noteNumber = 11;
                    break;
                }
        }
        noteNumber = (octave + 1) * 12 + noteNumber;
        // Only the first character of extra picks the direction, but the whole length sets the
        // amount. "bb" subtracts 2, and "#x" would add 2.
        if (extra.Length >= 1)
        {
            if (extra[0] == '#')
            {
                noteNumber += extra.Length;
            }
            else if (extra[0] == 'b')
            {
                noteNumber -= extra.Length;
            }
        }
        return noteNumber;
    }

    /// <summary>
    /// Turns one fret entry per string into a NoteInfo list. A -1 entry drops that string. The clef
    /// and both lookup arrays are picked by ProfileManager.CurrentInstrument. For any other
    /// instrument the arrays stay empty, so a non-skipped entry throws IndexOutOfRangeException.
    /// serverString must not be longer than the instrument's arrays.
    /// </summary>
    public static CopyQuizQuestion ConvertChordStringFromServer(string name, string displayName, int firstFret, int[] serverString)
    {
        int[] offsets = new int[0];
        int[] basicNoteOctaves = new int[0];
        string clef = string.Empty;

        switch (ProfileManager.CurrentInstrument)
        {
            case Instrument.Guitar:
                offsets = new int[]
                {
                    4,
                    11,
                    7,
                    2,
                    9,
                    4
                };
                basicNoteOctaves = new int[]
                {
                    5,
                    4,
                    4,
                    4,
                    3,
                    3
                };
                clef = "g";
                break;
            case Instrument.Ukulele:
                offsets = new int[]
                {
                    9,
                    4,
                    0,
                    7
                };
                basicNoteOctaves = new int[]
                {
                    4,
                    4,
                    4,
                    4
                };
                clef = "g";
                break;
            case Instrument.Bass:
                offsets = new int[]
                {
                    7,
                    2,
                    9,
                    4
                };
                basicNoteOctaves = new int[]
                {
                    2,
                    2,
                    1,
                    1
                };
                clef = "f";
                break;
        }

        int octaveSize = 12;
        List<ArgsName.NoteInfo> notes = new List<ArgsName.NoteInfo>();
        for (int i = 0; i < serverString.Length; i++)
        {
            if (serverString[i] == -1)
            {
                continue;
            }
            int fretNum = 0;
            // Every listed fret except open (0) is raised by firstFret - 1 when the window starts
            // above fret 1.
            if (firstFret > 1 && serverString[i] != 0)
            {
                fretNum = firstFret - 1;
            }
            // Integer division carries whole octaves into the string's base octave, and the
            // remainder (0 to 11 for non-negative sums) indexes noteNamesCommon. Example: offset
            // 11, fret 3, firstFret 1 gives 14. That is octave base + 1 and index 2.
            int finalNoteNum = offsets[i] + serverString[i] + fretNum;

            int finalOctave = (finalNoteNum / octaveSize) + basicNoteOctaves[i];
            finalNoteNum = finalNoteNum % octaveSize;
            // The first character of the name entry becomes the letter, and the second character,
            // if any, becomes extra. Length is 0 for every note built here.
            notes.Add(new NoteInfo(NoteNames.noteNamesCommon[finalNoteNum][0].ToString(),
                 finalOctave,
                  NoteNames.noteNamesCommon[finalNoteNum].Length > 1 ? NoteNames.noteNamesCommon[finalNoteNum][1].ToString() : string.Empty, 0));
        }
        // No finger list is given, so fingers ends up null and isShowLength is false.
        CopyQuizQuestion copyQuestion = new CopyQuizQuestion(name, displayName, clef, notes, false, null, Hand.Auto);
        return copyQuestion;
    }

    /// <summary>
    /// Stores strings as a copy of the caller's list, so later edits to that list do not reach the
    /// template.
    /// </summary>
    public struct FingeringChordTemplate
    {
        public string name;
        public string displayName;
        public int firstFret;
        public int[] strings;
        public bool barre;
        public bool isOneString;

        public FingeringChordTemplate(string name, string displayName, int firstFret, List<int> strings, bool barre = false, bool isOneString = false)
        {
            this.name = name;
            this.displayName = displayName;
            this.firstFret = firstFret;
            this.barre = barre;
            this.isOneString = isOneString;
            this.strings = strings.ToArray();
        }

        /// <summary>
        /// Always yields exactly six entries, so strings must have at least six elements or
        /// indexing throws. The copy into self is required because a lambda inside a struct method
        /// cannot capture this.
        /// </summary>
        public sbyte[] GetArrayForHash()
        {
            FingeringChordTemplate self = this;
            return Enumerable.Range(0, 6).Select(o => self.GetStringForSceneNumber(o)).ToArray();
        }

        /// <summary>
        /// Applies the same firstFret shift as GetNoteFromTuningForCurrentScene. A muted (-1) or
        /// open (0) entry comes back unchanged. Example: entry 2 with firstFret 7 returns 8.
        /// </summary>
        public sbyte GetStringForSceneNumber(int index)
        {
            sbyte result = (sbyte)strings[index];
            
            if (result == -1 || result == 0)
            {
                return result;
            }

            if (firstFret <= 1)
            {
                return result;
            }

            return (sbyte)(result + firstFret - 1);
        }
    }

    public struct CopyQuizQuestion
    {
        public string name;
        public string displayName;
        public string clef;
        public NoteInfo[] notes;
        public bool isShowLength;
        public int[] fingers;
        public Hand hand;

        /// <summary>
        /// Copies notes into an array and fingers too when present. A null fingers list stays null
        /// rather than becoming empty.
        /// </summary>
        public CopyQuizQuestion(string name, string displayName, string clef, List<NoteInfo> notes, bool isShowLength, List<int> fingers, Hand hand = Hand.Auto)
        {
            this.name = name;
            this.displayName = displayName;
            this.clef = clef;
            this.notes = notes.ToArray();
            this.isShowLength = isShowLength;
            this.fingers = fingers != null ? fingers.ToArray() : null;
            this.hand = hand;
        }
    }

    public struct NoteInfo
    {
        public string name;
        public int octave;
        public string extra;
        public int length;
        public NoteInfo(string name, int octave, string extra, int length)
        {
            this.name = name;
            this.octave = octave;
            this.extra = extra;
            this.length = length;
        }
    }

    public struct PhraseInfo
    {
        public string question;
        public string info;
        public PhraseInfo(string question, string info)
        {
            this.question = question;
            this.info = info;
        }
    }

    public struct ChordInstructionTable
    {
        public string title;
        public string text;
        public string video;
        public ChordInstructionTable(string title, string text, string video)
        {
            this.title = title;
            this.text = text;
            this.video = video;
        }
    }

    public struct AudioInfo
    {
        public AudioFile audioFile;
        public float delay;
        /// <summary>
        /// The first enum value is None = -1, so default(AudioInfo) has audioFile CorrectAnswer
        /// (0), not None.
        /// </summary>
        public AudioInfo(AudioFile audioPostfix, float delay)
        {
            audioFile = audioPostfix;
            this.delay = delay;
        }
    }

    public struct NameTask
    {
        public string correctName;
        public List<string> displayNames;
        /// <summary>
        /// Keeps the caller's displayNames list by reference, so changes made by either side are
        /// seen by the other.
        /// </summary>
        public NameTask(string correctName, List<string> displayNames)
        {
            this.correctName = correctName;
            this.displayNames = displayNames;
        }
    }

    /// <summary>
    /// The defaults give star thresholds 0, 1, 2 and 3 answers, withoutStars true and currentTime
    /// 1, until a caller overrides them.
    /// </summary>
    public class ResultEvaluation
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
    public struct ChordChallengeInfo
    {
        public string title;
        public string text;
        public int times;
        public string videoLink;
        public List<string> chordNames;
        /// <summary>
        /// Copies chordNames into a new list, so a null argument throws ArgumentNullException.
        /// </summary>
        public ChordChallengeInfo(string title, string text, int times, string videoLink, List<string> chordNames)
        {
            this.title = title;
            this.text = text;
            this.times = times;
            this.videoLink = videoLink;
            this.chordNames = new List<string>(chordNames);
        }
    }
    public struct ChordHearing
    {
        public string questionText;
        public string questionLink;
        public string additionalInfo;
        public List<string> answers;
        /// <summary>
        /// rightAnswer is always index 0 and secondAnswer index 1. The third and fourth are added
        /// only when non-empty, so answers holds two to four entries in that order.
        /// </summary>
        public ChordHearing(string questionText, string questionLink, string rightAnswer, string secondAnswer, string thirdAnswer, string fourAnswer, string additionalInfo)
        {
            this.questionText = questionText;
            this.questionLink = questionLink;
            this.additionalInfo = additionalInfo;
            answers = new List<string>();
            answers.Add(rightAnswer);
            answers.Add(secondAnswer);
            if (!string.IsNullOrEmpty(thirdAnswer))
            {
                answers.Add(thirdAnswer);
            }
            if (!string.IsNullOrEmpty(fourAnswer))
            {
                answers.Add(fourAnswer);
            }
        }
    }
    public enum ActionPlayArgs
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

    public enum AudioFile
    {
        /// <summary>
        /// CorrectAnswer is 0 and WrongAnswer is 1 because None takes -1.
        /// </summary>
        None = -1,
        CorrectAnswer,
        WrongAnswer
    }

    public enum Hand
    {
        Auto,
        Left,
        Right
    }

    public enum RepeatBy
    {
        /// <summary>
        /// None is -1, so default(RepeatBy) is Combo, not None.
        /// </summary>
        None = -1,
        Combo,
        Practice,
        Once,
        Round
    }

    public class TaskSetting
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

        /// <summary>
        /// The constructor always resets stars to 0, whatever the other settings are.
        /// </summary>
        public TaskSetting(bool show, string title, string text, int min, int max, int target, int step, int repeat, string video, bool stepMode)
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
            stars = 0;
        }
    }

    public enum GameMode
    {
        ActionTask,
        SongOverview,
        ChordChart
    }
}
