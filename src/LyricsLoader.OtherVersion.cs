/*
 * Gathers the lyrics of each newly loaded exercise into parallel lists and announces them through
 * a static event. When exercise data arrives, every list is cleared and then one source is read.
 * Guitar Pro header lyrics give one text and start time per sung note, with phrase starts found by
 * timing rules; otherwise a song lyrics file supplies phrase start ids, time ranges and texts;
 * otherwise, for voice, exercise events are grouped into phrases with time ranges. Only a
 * successful read records this loader as LastNotifiedLyricsLoaderInstance, which lets listeners
 * created later fetch the current lyrics; other outcomes still raise the event with the cleared
 * lists.
 */
using Privaren.Utilities;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public class LyricsLoader : MonoBehaviour
{
    public delegate void LyricsChangedHandler(LyricsLoader lyricsLoader);

    public static event LyricsChangedHandler OnLyricsChanged;

    public static LyricsLoader LastNotifiedLyricsLoaderInstance { get; private set; }

    public List<string> LyricTexts { get; private set; }

    public List<TimeSpan> LyricTimes { get; private set; }

    public List<TimeRange> LyricTimeRanges { get; private set; }

    public List<int> LyricPhraseIds { get; private set; }

    public List<LyricPhrase> LyricPhrases { get; private set; }

    private void Awake()
    {
        // The lists are created before subscribing, so the load handler can always clear them.
        LyricTexts = new List<string>();
        LyricTimes = new List<TimeSpan>();
        LyricTimeRanges = new List<TimeRange>();
        LyricPhraseIds = new List<int>();
        LyricPhrases = new List<LyricPhrase>();

        MainGameplayController.OnExerciseDataLoaded += HandleExerciseDataLoaded;
    }

    private void OnDestroy()
    {
        MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDataLoaded;
    }

    private void NotifyLyricsChange(bool updateLastLoaderReference = false)
    {
        if (updateLastLoaderReference)
        {
            LastNotifiedLyricsLoaderInstance = this;
        }

        if (OnLyricsChanged != null)
        {
            OnLyricsChanged(this);
        }
    }

    private void HandleExerciseDataLoaded(ExerciseDescriptor exercise, ExerciseData exerciseData)
    {
        // Listeners hold references to these same lists, which are emptied here rather than
        // replaced.
        LyricTexts.Clear();
        LyricTimes.Clear();
        LyricPhraseIds.Clear();
        LyricTimeRanges.Clear();
        LyricPhrases.Clear();

        // A Guitar Pro score takes precedence: if it has no header lyrics, no other source is
        // tried, even for voice.
        GpFile guitarProFile = exerciseData.Score as GpFile;
        if (guitarProFile != null)
        {
            if (guitarProFile.Header.Lyrics != null)
            {
                ReadLyricsFromGpFile(exerciseData, guitarProFile);
                return;
            }
        }
        else if (SongLoader.Latest.LoadedSongData.LyricsFile != null)
        {
            if (SongLoader.Latest.LoadedSongData.LyricsFile != null)
            {
                YLog.UnityLogger(YLog.Level.INFO, "Adding lyrics from LyricsFile");
                ReadLyricsFromLyricsFile();
                return;
            }
        }
        else if (ProfileManager.CurrentInstrument == Instrument.VOICE)
        {
            ReadLyricsFromXML(exerciseData);
            return;
        }

        // Reached when no source applied; listeners are told the lyrics are now empty, but the
        // last-notified reference is kept.
        NotifyLyricsChange();
    }

    private void ReadLyricsFromGpFile(ExerciseData exerciseData, GpFile guitarProFile)
    {
        Lyrics vocalTrackLyrics = guitarProFile.Header.Lyrics;
        MusicScoreTimeGrid timeGrid = exerciseData.TimeGrid;

        int rolledOutMeasureCount = timeGrid.RolledOutMeasureIds.Length;
        int trackCount = guitarProFile.Body.Tracks.Length;
        var measureTrackPairs = guitarProFile.Body.MeasureTrackPairs;

        // The header stores a 1-based track number; an out-of-range value leaves the lyrics empty.
        int trackNumber = vocalTrackLyrics.TrackNumber - 1;

        if (trackNumber < 0 || trackNumber >= trackCount)
        {
            NotifyLyricsChange();
            return;
        }

        // Only the first lyrics line is read.
        string fullyqualifiedLyrics = vocalTrackLyrics.Lines[0];

        string[] lyricsArr = SplitGuitarProLyrics(fullyqualifiedLyrics);

        Debug.Log("Reading lyrics from track " + guitarProFile.Body.Tracks[trackNumber].Name);
        int lyricCountingIndex = 0;
        for (int rollOutIndex = 0; rollOutIndex < rolledOutMeasureCount; ++rollOutIndex) // go through all measures
        {
            int measureId = timeGrid.RolledOutMeasureIds[rollOutIndex];

            // Rolled-out entries with negative ids carry no beats and are skipped.
            if (measureId < 0)
            {
                continue; // Ending measures, no beats.
            }

            // Measure-track pairs are stored measure by measure; with 3 tracks, measure 4 of track
            // 1 is at 3 * 4 + 1 = 13.
            int measureTrackPairIndex = trackCount * measureId;
            var beats = measureTrackPairs[measureTrackPairIndex + trackNumber].Beats;

            int beatCount = beats.Count;
            float measureProgress = 0.0f;
            for (int beatIndex = 0; beatIndex < beatCount; ++beatIndex)
            {
                var beat = beats[beatIndex];

                // Each beat whose first note is not a tie takes the next syllable, timed at the
                // beat's start; syllables beyond the last such beat are dropped.
                if (beat.Notes != null && beat.Notes.Length > 0 && !beat.Notes[0].IsTieNote) // Check if is vocal note.
                {
                    if (lyricCountingIndex < lyricsArr.Length)
                    {
                        LyricTexts.Add(lyricsArr[lyricCountingIndex]); // Gets start of beat timing for reference to "lyric duration". 
                        LyricTimes.Add(timeGrid.GetAudioTimeForMusicScoreTime(rollOutIndex, measureProgress));
                        lyricCountingIndex++;
                    }
                }

                // measureProgress advances for every beat, sung or not, so times stay aligned with
                // the score in quarter notes.
                measureProgress += GuitarProFileTool.BeatDurationTo4thNotes(beat);
            }
        }

        // Loop done, lyrics read.
        LyricPhraseIds = FindPhraseStartIndices(LyricTimes, LyricTexts);

        NotifyLyricsChange(true);
    }

    private void ReadLyricsFromLyricsFile()
    {
        LyricsFile lyricsFile = SongLoader.Latest.LoadedSongData.LyricsFile;

        // This path fills phrase ids, time ranges and texts, but leaves LyricTimes and
        // LyricPhrases empty.
        LyricPhraseIds.AddRange(lyricsFile.LyricPhraseStartIds);
        LyricTimeRanges.AddRange(lyricsFile.LyricTimeRanges);
        LyricTexts.AddRange(lyricsFile.LyricTexts);

        NotifyLyricsChange(true);
    }

    private void ReadLyricsFromXML(ExerciseData exerciseData)
    {
        List<TimeRange> lyricTimes = new List<TimeRange>();
        List<string> lyricPhrase = new List<string>();
        List<VoiceLyrics.Syllabic> lyricWordSyllabics = new List<VoiceLyrics.Syllabic>();
        TimeSpan? timeStamp = null;

        foreach (ExerciseEvent eev in exerciseData.EnumerateEvents())
        {
            List<Note> notes = eev.GetRolledOutNotes();
            List<string> lyrics = VoiceLyrics.GetEventLyrics(eev);
            string lyric = lyrics.Count > 0 ? lyrics[0] : string.Empty;
            VoiceLyrics.Syllabic lyricSyllabic = VoiceLyrics.GetSyllabic(eev);
            // A phrase ends at any event holding a lyrics line end note, and always at the last
            // event, so no collected words are left over.
            bool phraseEnd = notes.Any(n => n.IsLyricsLineEndNote()) || eev.NextEvent == null;

            // No value means the phrase being collected has no start yet, so the first event after a
            // phrase end sets it.
            if(timeStamp == null)            
            {
                timeStamp = eev.Time.Start;
            }

            lyricPhrase.Add(lyric);
            lyricWordSyllabics.Add(lyricSyllabic);
            lyricTimes.Add(eev.Time);

            if (phraseEnd)
            {
                LyricTimeRanges.Add(TimeRange.FromStartAndEnd(timeStamp.Value, eev.Time.End));
                // ToList copies the collected lists, so clearing them below does not empty the
                // stored phrase; LyricTimeRanges and LyricPhrases each get one entry per phrase,
                // keeping the same index for both.
                LyricPhrases.Add(new LyricPhrase(lyricPhrase.ToList(), lyricWordSyllabics.ToList(), lyricTimes.ToList()));
                timeStamp = null;

                lyricPhrase.Clear();
                lyricWordSyllabics.Clear();
                lyricTimes.Clear();
            }
        }

        NotifyLyricsChange(true);
    }

    // Find the start indices of the phrases
    private static List<int> FindPhraseStartIndices(IList<TimeSpan> LyricTimes, IList<string> LyricTexts)
    {
        List<int> phraseStartIndices = new List<int>();

        int beatCount = LyricTimes.Count;
        if (beatCount == 0)
        {
            return phraseStartIndices;
        }

        // The first word always starts a phrase; empty input gives no phrases.
        phraseStartIndices.Add(0);

        TimeSpan timeRangeStart = LyricTimes[0];

        for (int i = 1; i < beatCount; ++i)
        {
            string phrase = LyricTexts[i - 1].Trim();
            // A previous text ending in a hyphen is the first part of a split word, so no phrase
            // may start inside it, whatever the timing.
            if (phrase.EndsWith("-"))
            {
                continue;
            }

            bool phraseEndsWithComma = phrase.EndsWith(",");
            TimeSpan timeRange = LyricTimes[i] - timeRangeStart;
            TimeSpan distance = LyricTimes[i] - LyricTimes[i - 1];

            bool commaExceedsMaxDuration = (timeRange > TimeSpan.FromSeconds(MaxCommaDuration) && phraseEndsWithComma);
            bool distanceExceedsMaxDuration = distance > TimeSpan.FromSeconds(MinDelayBetweenNotes);
            bool timeRangeExceedsMaxDuration = timeRange > TimeSpan.FromSeconds(MaxPhraseDuration);

            // Example: times 0, 0.5, 1.2 with texts "a", "b,", "c": at index 2 the phrase spans
            // 1.2s after a comma, above MaxCommaDuration, so a new phrase starts at "c". A gap
            // above MinDelayBetweenNotes or a span above MaxPhraseDuration also starts one.
            if (commaExceedsMaxDuration || distanceExceedsMaxDuration || timeRangeExceedsMaxDuration)
            {
                phraseStartIndices.Add(i);
                timeRangeStart = LyricTimes[i];
            }
        }
        return phraseStartIndices;
    }

    public static List<string> GetPhraseTexts(IList<int> phraseStartIds, IList<string> texts)
    {
        List<string> phraseTexts = new List<string>();
        int textsCount = texts.Count;
        int phraseCount = phraseStartIds.Count;
        for (int phraseNumber = 1; phraseNumber <= phraseCount; ++phraseNumber)
        {
            // Each phrase runs from its start id up to the next start id, and the last one to the
            // end of the texts. Example: starts 0 and 2 over five texts give "t0 t1 " and "t2 t3
            // t4 ", with each word followed by a space.
            int startIndex = phraseStartIds[phraseNumber - 1];
            int endIndex = textsCount;
            if (phraseNumber < phraseCount)
            {
                endIndex = phraseStartIds[phraseNumber];
            }

            StringBuilder builder = new StringBuilder();
            for (int i = startIndex; i < endIndex; ++i)
            {
                builder.Append(texts[i]);
                builder.Append(' ');
            }
            phraseTexts.Add(builder.ToString());
        }

        return phraseTexts;
    }

    public static string[] SplitGuitarProLyrics(string lyrics)
    {
        // Example: "hel-lo world" gives "hel -", "lo" and "world"; every hyphen part except the
        // last gets " -", so FindPhraseStartIndices keeps the word in one phrase. Empty parts are
        // removed, so a doubled or trailing hyphen adds no marker.
        string[] strArr = lyrics.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        List<string> strList = new List<string>();

        char[] hyphenChar = { '-' };

        for (int iStr = 0; iStr < strArr.Length; iStr++)
        {
            string[] wordArr = strArr[iStr].Split(hyphenChar, StringSplitOptions.RemoveEmptyEntries);

            int wordCompCount = wordArr.Length;
            for (int iw = 0; iw < wordCompCount; ++iw)
            {
                string word = wordArr[iw];
                if (iw < (wordCompCount - 1))
                {
                    word += " -";
                }
                strList.Add(word);
            }
        }

        strArr = strList.ToArray();

        return strArr;
    }

    /// <summary>
    /// Durations in seconds, used by FindPhraseStartIndices.
    /// </summary>
    private const float MaxCommaDuration = 1.0f;

    private const float MaxPhraseDuration = 4.0f;

    private const float MinDelayBetweenNotes = 2.0f;
}
