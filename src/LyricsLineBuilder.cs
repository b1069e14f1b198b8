/*
 * Turns an exercise's lyrics into display lines with timing. BuildLines checks whether any note
 * carries a line-end mark and picks the mark-based path if so, otherwise the length-based one. The
 * length-based path gathers one syllable, syllabic and time per event into three parallel lists.
 * It splits them into index ranges of roughly even length near 30 characters, then yields each
 * line followed by a one-syllable preview of what comes next.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using MusicScore;
using Utilities;

public static partial class LyricsLineBuilder
{
	private const int MaxLineLength = 30;
	private const float EndPadding = 0.5f;

	/// <summary>
	/// Stops at the first event that has a line-end note and returns false if no event has one.
	/// </summary>
	private static bool HasLineEndMarks(ExerciseData exercise)
	{
		foreach (ExerciseEvent exerciseEvent in exercise.EnumerateEvents())
		{
			var notes = exerciseEvent.AllNotes;
			bool hasLineEnd = notes.Any(IsLineEndNote);
			if (hasLineEnd)
			{
				return true;
			}
		}
		return false;
	}

	public static IEnumerable<LyricsLine> BuildLines(ExerciseData exercise)
	{
		// The lists start empty and the chosen builder fills them with one entry per event, so an
		// index means the same event in all three.
		List<TimeRange> times = new List<TimeRange>();
		List<string> syllables = new List<string>();
		List<MusicXMLUtils.Structure.Syllabic> syllabics = new List<MusicXMLUtils.Structure.Syllabic>();
		if (HasLineEndMarks(exercise))
		{
			return BuildLinesFromLineEndMarks(exercise, syllables, syllabics, times);
		}
		return BuildLinesByLength(exercise, syllables, syllabics, times);
	}

	private static void CollectSyllables(ExerciseData exercise, List<string> syllables, List<MusicXMLUtils.Structure.Syllabic> syllabics, List<TimeRange> times)
	{
		foreach (ExerciseEvent exerciseEvent in exercise.EnumerateEvents())
		{
			List<string> eventLyrics = VoiceLyrics.GetEventLyrics(exerciseEvent);
			// Events without lyrics keep an empty string so indexes stay aligned with times; later
			// steps skip these entries.
			string syllable = ((eventLyrics.Count == 0) ? string.Empty : eventLyrics[0]);
			MusicXMLUtils.Structure.Syllabic syllabic = VoiceLyrics.GetSyllabic(exerciseEvent);
			syllables.Add(syllable);
			syllabics.Add(syllabic);
			times.Add(exerciseEvent.Time);
		}
	}

	private static void SplitIntoLines(int totalLength, int first, int last, List<string> syllables, List<MusicXMLUtils.Structure.Syllabic> syllabics, List<Tuple<int, int>> lines)
	{
		// Divides the total evenly rather than filling lines to 30: 70 characters give
		// Ceiling(70/30) = 3 lines and a target of 70/3 = 23 each.
		int lineCount = (int)System.Math.Ceiling((float)totalLength / 30f);
		int targetLength = totalLength / lineCount;
		int lineStart = first;
		int currentLength = 0;
		for (int i = first; i <= last; i++)
		{
			if (syllables[i] == string.Empty)
			{
				continue;
			}
			int wordLength = 0;
			int? wordEnd = null;
			bool wordComplete = false;
			// Scans ahead from a word's first nonempty syllable, summing syllable lengths until a
			// single or end syllable completes it; if no syllable completes it, wordEnd stays null
			// and i is not advanced.
			for (int j = i; j <= last; j++)
			{
				if (!(syllables[j] == string.Empty))
				{
					switch (syllabics[j])
					{
					case MusicXMLUtils.Structure.Syllabic.single:
						wordLength = syllables[j].Length;
						wordEnd = j;
						wordComplete = true;
						break;
					case MusicXMLUtils.Structure.Syllabic.begin:
						wordLength = syllables[j].Length;
						break;
					case MusicXMLUtils.Structure.Syllabic.middle:
						wordLength += syllables[j].Length;
						break;
					case MusicXMLUtils.Structure.Syllabic.end:
						wordLength += syllables[j].Length;
						wordEnd = j;
						wordComplete = true;
						break;
					}
					if (wordComplete)
					{
						break;
					}
				}
			}
			int wordStart = i;
			// Moves i onto the word's last syllable so the loop's next step starts after the word.
			i = (wordEnd.HasValue ? wordEnd.Value : i);
			// restEmpty tells whether this is the last word with text, so the final line can close
			// even when empty entries follow it.
			bool restEmpty = true;
			for (int k = i + 1; k <= last; k++)
			{
				if (syllables[k] != string.Empty)
				{
					restEmpty = false;
					break;
				}
			}
			int lengthWithWord = currentLength + wordLength;
			if (lengthWithWord > targetLength)
			{
				// Closes the final line; if adding the last word would pass 30, the line ends before
				// that word and the loop restarts from it.
				if (i == last || restEmpty)
				{
					if (lengthWithWord > 30 && wordStart > lineStart)
					{
						int lineEnd = wordStart - 1;
						lines.Add(new Tuple<int, int>(lineStart, lineEnd));
						currentLength = 0;
						// Rewinds so the loop increment revisits this word as the first of a new
						// line, where it then closes the final line through last.
						i = wordStart - 1;
						lineStart = wordStart;
					}
					else
					{
						lines.Add(new Tuple<int, int>(lineStart, last));
					}
				}
				else
				{
					// Closes the line just before this word and opens the next line with it; the
					// +1 counts the space after the word.
					currentLength = wordLength + 1;
					int lineEnd = wordStart - 1;
					lines.Add(new Tuple<int, int>(lineStart, lineEnd));
					lineStart = lineEnd + 1;
				}
			}
			else if (restEmpty || i == last)
			{
				lines.Add(new Tuple<int, int>(lineStart, last));
			}
			else
			{
				// The word fits under the target, so it is added along with its trailing space.
				currentLength += wordLength + 1;
			}
		}
	}

	/// <summary>
	/// Measures a line the way BuildLineText lays it out: syllables inside a word join directly and
	/// each completed word adds one space, so begin "to" plus end "day" counts 6.
	/// </summary>
	private static int CountLineCharacters(int start, int end, List<MusicXMLUtils.Structure.Syllabic> syllabics, List<string> syllables)
	{
		int count = 0;
		for (int i = start; i <= end; i++)
		{
			if (syllables[i] == string.Empty)
			{
				continue;
			}
			if (syllabics[i] == MusicXMLUtils.Structure.Syllabic.end || syllabics[i] == MusicXMLUtils.Structure.Syllabic.single)
			{
				count += syllables[i].Length + 1;
			}
			else if (syllabics[i] == MusicXMLUtils.Structure.Syllabic.begin || syllabics[i] == MusicXMLUtils.Structure.Syllabic.middle)
			{
				count += syllables[i].Length;
			}
		}
		return count;
	}

	private static string BuildLineText(int start, int end, List<MusicXMLUtils.Structure.Syllabic> syllabics, List<string> syllables)
	{
		// Joins syllables inside a word and adds a space after each single or end syllable,
		// matching the space CountLineCharacters counts.
		string text = string.Empty;
		for (int i = start; i <= end; i++)
		{
			switch (syllabics[i])
			{
			case MusicXMLUtils.Structure.Syllabic.single:
				text = text + syllables[i] + " ";
				break;
			case MusicXMLUtils.Structure.Syllabic.end:
				text = text + syllables[i] + " ";
				break;
			case MusicXMLUtils.Structure.Syllabic.begin:
				text += syllables[i];
				break;
			case MusicXMLUtils.Structure.Syllabic.middle:
				text += syllables[i];
				break;
			}
		}
		return text;
	}

	private static IEnumerable<LyricsLine> BuildLinesByLength(ExerciseData exercise, List<string> syllables, List<MusicXMLUtils.Structure.Syllabic> syllabics, List<TimeRange> times)
	{
		// This method is an iterator, so the lists are filled on first enumeration, not when
		// BuildLines returns.
		CollectSyllables(exercise, syllables, syllabics, times);
		float beatDuration = GetBeatDuration(exercise);
		double firstStart = times[0].Start;
		List<Tuple<int, int>> lines = new List<Tuple<int, int>>();
		// The line count comes from the characters of all the lyrics, a space after each word.
		SplitIntoLines(CountLineCharacters(0, syllables.Count - 1, syllabics, syllables), 0, syllables.Count - 1, syllables, syllabics, lines);
		foreach (Tuple<int, int> line in lines)
		{
			int start = line.Item1;
			int end = line.Item2;
			// Each range yields two entries: the line itself, highlighted over a span derived from
			// its character count, then a preview of the next sung syllable.
			yield return new LyricsLine
			{
				atn = PanelWithLyricsLine.GetHighlightingTimeSpan(CountLineCharacters(start, end, syllabics, syllables)),
				Text = BuildLineText(start, end, syllabics, syllables),
				Time = times[start]
			};
			float nextTime;
			int nextIndex;
			// A single line covering every event has nothing after it, so the preview sits one
			// beat after the last event and shows the last entry.
			if (start == 0 && end == syllables.Count - 1)
			{
				nextTime = (float)times[times.Count - 1].Start + beatDuration;
				nextIndex = syllables.Count - 1;
			}
			else
			{
				// Otherwise the preview is the first nonempty syllable starting after the line's
				// last event; if there is none, the search stops at the last index.
				nextTime = (float)times[end].Start;
				for (nextIndex = 0; nextIndex < syllables.Count - 1; nextIndex++)
				{
					if (!(syllables[nextIndex] == string.Empty) && times[nextIndex].Start > nextTime)
					{
						break;
					}
				}
			}
			// The preview has zero highlight length and a time range one unit wide, truncated to
			// whole units.
			yield return new LyricsLine
			{
				atn = PanelWithLyricsLine.GetHighlightingTimeSpan(0),
				Text = syllables[nextIndex],
				Time = new TimeRange((int)nextTime, (int)(nextTime + 1f))
			};
		}
	}

	/// <summary>
	/// Takes the median tempo in beats per minute across synchronization points and converts it to
	/// seconds per beat: a median of 120 gives 60/120 = 0.5.
	/// </summary>
	private static float GetBeatDuration(ExerciseData exercise)
	{
		MusicScoreTimeGrid timeGrid = exercise.TimeGrid;
		List<double> tempos = new List<double>();
		foreach (var point in timeGrid.synchronizationPoints)
		{
			tempos.Add(point.GetTempoBeatsPerMinute());
		}
		return 60f / (float)ScoreWithAudioAligner.GetMedian(tempos.ToArray());
	}

	private static bool IsLineEndNote(MusicScore.Note note)
	{
		return note.IsLyricsLineEndNote();
	}
}
