using System;
using System.Collections.Generic;
using System.Text;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

/// <summary>
/// Stores read lyric lines and their starting time and phrase data in public lists.
/// </summary>
public class LyricsLoader : MonoBehaviour
{
    /// <summary>
    /// LyricTexts and LyricTimes are parallel lists: entry i's text starts at LyricTimes[i].
    /// </summary>
    public List<string> LyricTexts { get; private set; }
    public List<TimeSpan> LyricTimes { get; private set; }

    /// <summary>
    /// Indices in <see cref="LyricTexts"/> and <see cref="LyricTimes"/> which begin a new phrase.
    /// </summary>
    public List<int> LyricPhraseStartIds { get; private set; }

    // Map last triggered event property to instance
    public static LyricsLoader LastNotifiedLyricsLoaderInstance { get; private set; }

    public delegate void LyricsLoaderDelegate(LyricsLoader sender);
    public static event LyricsLoaderDelegate OnLyricsChanged;

    void Awake()
    {
        // Created in Awake, so the lists are never null, even if no exercise has loaded.
        LyricTexts = new List<string>();
        LyricTimes = new List<TimeSpan>();
        LyricPhraseStartIds = new List<int>();
        MainGameplayController.OnExerciseDataLoaded += HandleExerciseDataLoaded;
    }

    private void OnDestroy()
    {
        MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDataLoaded;
    }

    /// <summary>
    /// Notifies all subscribers to this event.
    /// </summary>
    /// <param name="setThisInstanceAsLastNotifier">
    /// True if this should make <see cref="LastNotifiedLyricsLoaderInstance"/> point to this instance.
    /// </param>
    private void NotifyLyricsChange(bool setThisInstanceAsLastNotifier = false)
    {
        if (setThisInstanceAsLastNotifier)
        {
            // Should always set the LastNotifiedLyricsLoaderInstance first!
            LastNotifiedLyricsLoaderInstance = this;
        }

        if (OnLyricsChanged != null)
        {
            OnLyricsChanged(this);
        }
    }

    private void HandleExerciseDataLoaded(Song songData, ExerciseScoreData exercise)
    {
        // Clear old lyric texts etc for this loader.
        LyricTexts.Clear();
        LyricTimes.Clear();
        LyricPhraseStartIds.Clear();

        // Only Guitar Pro exercises carry lyrics. Any other type leaves all lists empty.
        GpFile file = (exercise as GpExerciseData) == null ? null : ((GpExerciseData)exercise).GuitarProFile;
        if (file == null)
        {
            // Listeners are notified even on early returns, so they drop the previous song's
            // lyrics. LastNotifiedLyricsLoaderInstance is left unchanged here.
            NotifyLyricsChange();
            return;
        }
        Lyrics lyrics = file.Header.Lyrics;
        if (lyrics == null)
        {
            NotifyLyricsChange();
            return;
        }

        MusicScoreTimeGrid timeGrid = MainGameplayController.Instance.TimeGrid;
        int measuresCount = timeGrid.RolledOutMeasureIds.Length;
        int tracksCount = file.Body.Tracks.Length;
        MeasureTrackPair[] gpMeasureTracks = file.Body.MeasureTrackPairs;
        // The lyrics track number is 1-based. A value of 0, or one above the track count, gives no
        // lyrics.
        int iLyricsTrackNbr = lyrics.TrackNumber - 1;
        if (iLyricsTrackNbr < 0 || iLyricsTrackNbr >= tracksCount)
        {
            NotifyLyricsChange();
            return;
        }

        // Only the first lyrics line is read.
        string lyricsText = lyrics.Lines[0];
        string[] lyricsPhrases = SplitGuitarProLyrics(lyricsText);

        Debug.Log("Reading lyrics from track " + file.Body.Tracks[iLyricsTrackNbr].Name);

        int lyricPhraseId = 0;      // lyric phrase number in body
        for (int measureId = 0; measureId < measuresCount; ++measureId)
        {
            // Maps the played measure index to a Guitar Pro measure id. Negative ids have no
            // measure data and are skipped.
            int measureGpId = timeGrid.RolledOutMeasureIds[measureId];
            if (measureGpId < 0)
                continue;
            // Pairs are stored measure-major: index = tracksCount * measure + track. For example,
            // with 3 tracks, measure 2 and track 1 give 7.
            int iLyricsTrackStartInList = tracksCount * measureGpId;
            List<Beat> beats = gpMeasureTracks[iLyricsTrackStartInList + iLyricsTrackNbr].Beats;
            int beatsCount = beats.Count;
            float beatTime = 0;
            for (int beatId = 0; beatId < beatsCount; ++beatId)
            {
                // Each beat whose first note is not a tie takes the next syllable. Rests and tied
                // notes take none. Once syllables run out, later beats add nothing.
                Beat curBeat = beats[beatId];
                // Note, currently not parsing GP file lyric beat offset. May need to do it sometime, since its important for EAP
                if (curBeat.Notes != null && curBeat.Notes.Length > 0 && !curBeat.Notes[0].IsTieNote)
                {
                    if (lyricPhraseId < lyricsPhrases.Length)
                    {
                        LyricTexts.Add(lyricsPhrases[lyricPhraseId]);
                        LyricTimes.Add(timeGrid.GetAudioTimeForMusicScoreTime(measureId, beatTime));
                        ++lyricPhraseId;
                    }
                }

                // Counted in quarter notes from the measure start. It advances for every beat,
                // including rests and ties.
                beatTime += (float)GuitarProFileTool.BeatDurationTo4thNotes(curBeat);
            }
        }

        LyricPhraseStartIds = FindPhraseStartIndices(LyricTimes, LyricTexts);

        // Only a completed load makes this instance the last notifier.
        NotifyLyricsChange(true);
    }

    /// <summary>
    /// Finds indices in lyric arrays which start a new phrase. Heuristic.
    /// </summary>
    /// <param name="times"></param>
    /// <param name="lyricTexts"></param>
    /// <returns></returns>
    static List<int> FindPhraseStartIndices(IList<TimeSpan> times, IList<string> lyricTexts)
    {
        // Empty input gives an empty list; otherwise index 0 always starts a phrase.
        List<int> phraseStarts = new List<int>();
        int lyricsCount = times.Count;
        if (lyricsCount == 0)
            return phraseStarts;

        phraseStarts.Add(0);
        TimeSpan phraseStartTime = times[0];
        for (int i = 1; i < lyricsCount; ++i)
        {
            // Checks the previous syllable. A trailing "-", added by SplitGuitarProLyrics, keeps
            // the next syllable in the same phrase regardless of timing.
            string curText = lyricTexts[i - 1].Trim();
            if (curText.EndsWith("-"))
            {
                // Dashed word continues, don't start new phrase
                continue;
            }

            bool curTextEndsComma = curText.EndsWith(",");
            TimeSpan timeSinceSectionStart = times[i] - phraseStartTime;
            bool longTimeSincePhraseStart = timeSinceSectionStart > TimeSpan.FromSeconds(4);
            bool medTimeSincePhraseStart = timeSinceSectionStart > TimeSpan.FromSeconds(1);
            TimeSpan timeSinceLastLyric = times[i] - times[i - 1];
            bool longPause = timeSinceLastLyric > TimeSpan.FromSeconds(2);
            // A new phrase starts after a comma once the phrase is over 1 s long, after a pause
            // over 2 s, or once the phrase is over 4 s long. For example, a phrase started at 0 s
            // with the next syllable at 4.5 s splits there.
            if ((medTimeSincePhraseStart && curTextEndsComma) || longPause || longTimeSincePhraseStart)
            {
                phraseStarts.Add(i);
                phraseStartTime = times[i];
            }
        }

        return phraseStarts;
    }

    /// <summary>
    /// Joins all phrases
    /// </summary>
    /// <param name="phraseStartIds"></param>
    /// <param name="lyricTexts"></param>
    /// <returns></returns>
    public static List<string> GetPhraseTexts(IList<int> phraseStartIds, IList<string> lyricTexts)
    {
        List<string> result = new List<string>();
        int lyricsCount = lyricTexts.Count;
        int phrasesCount = phraseStartIds.Count;
        // Each phrase runs from its start index up to the next start; the last one runs to the end
        // of the lyrics. Every syllable is followed by a space, so results end with a space.
        for (int phraseStartIdx = 1; phraseStartIdx <= phrasesCount; ++phraseStartIdx)
        {
            int phraseStartId = phraseStartIds[phraseStartIdx - 1];
            int phraseEndId = lyricsCount;
            if (phraseStartIdx < phrasesCount)
                phraseEndId = phraseStartIds[phraseStartIdx];

            StringBuilder sb = new StringBuilder();
            for (int lyricId = phraseStartId; lyricId < phraseEndId; ++lyricId)
            {
                sb.Append(lyricTexts[lyricId]);
                sb.Append(' ');
            }

            result.Add(sb.ToString());
        }

        return result;
    }

    /// <summary>
    /// Splits guitar pro lyrics into phrases. Returns the lyrics cut to phrases.
    /// </summary>
    /// <param name="lyricsStr"></param>
    /// <returns></returns>
    public static string[] SplitGuitarProLyrics(string lyricsStr)
    {
        // Split by spaces and line breaks, then split dashed words into syllables
        string[] lyricsPhrases = lyricsStr.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        List<string> fixedLyricPhrases = new List<string>();
        char[] dashSplitDelimiters = new[] { '-' };
        for (int phraseId = 0; phraseId < lyricsPhrases.Length; ++phraseId)
        {
            // Examples: "hel-lo" gives "hel -" and "lo". "a--b" gives "a -" and "b". A trailing
            // dash, as in "a-", gives just "a".
            string[] subPhrases = lyricsPhrases[phraseId].Split(dashSplitDelimiters, StringSplitOptions.RemoveEmptyEntries);
            int subCount = subPhrases.Length;
            for (int i = 0; i < subCount; ++i)
            {
                string subStr = subPhrases[i];
                if (i < subCount - 1)
                {
                    subStr += " -";
                }
                fixedLyricPhrases.Add(subStr);
            }
        }
        lyricsPhrases = fixedLyricPhrases.ToArray();
        return lyricsPhrases;
    }
}
