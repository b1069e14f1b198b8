/*
 * Shows the song lyrics on screen in step with the exercise audio track, in one of two ways chosen
 * by the current instrument. For voice, each frame buffers the phrases whose start falls within a
 * six-second look-ahead window and keeps that buffer sorted. It then drops phrases that no longer
 * overlap the window, hands buffered phrases to a fixed pool of phrase slots one per frame, and
 * drives a progress mask over the current phrase. For other instruments, it binary-searches the
 * word times to find the first unsung word, then draws the current phrase split into highlighted
 * and upcoming parts, with the next phrase as plain text. State is reset whenever a lyrics loader
 * reports new lyrics, and visibility is recomputed on mode, notation and chord-diagram events.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Privaren.Utilities;
using LanleTor;

public class Lyrics2DMenuPage : MenuPage<Lyrics2DMenuPage>
{
    // size and position options to control text rendering for song and voice lyrics
    private const int NextPhraseFontSize    = 70;
    private const int CurrentPhraseFontSize = 90;
    private const float CurrentLinePosition = 140f;

    /// <summary>
    /// Number of phrase slots created for voice lyrics; each lyrics change destroys the old slots
    /// and makes exactly this many, so at most this many phrases are on screen at once.
    /// </summary>
    private const int NumPhraseSlots           = 2;
    /// <summary>
    /// Length in seconds of the window, starting at the playback position, in which a phrase's
    /// start must fall for the phrase to be buffered.
    /// </summary>
    private const int NextLyricLookAheadSeconds = 6;

    [SerializeField] Color highlightColor;
    [SerializeField] Color upcomingWordColor;

    [SerializeField] Text currentLineText;
    [SerializeField] Text nextLineText;

    [SerializeField] GameObject currentLine;
    [SerializeField] GameObject nextLine;

    [SerializeField] private LyricPhraseSlot phraseSlotProto;
    [SerializeField] private RectTransform phraseSlotRoot;
    [SerializeField] private LyricsPhraseProgressBar progressBar;
    [SerializeField] private LyricPhraseSlotMask phraseSlotMask;

    private LyricsLoader lyricsLoader;
    private List<string> phrases;
    /// <summary>
    /// Phrase count for the active mode, taken from the voice phrase list or from the built phrase
    /// texts; it is the upper bound when scanning phrases into the buffer.
    /// </summary>
    private int lyricsCount;
    /// <summary>
    /// Rich-text format string built in Awake from the two colors; argument 0 is the part already
    /// sung and argument 1 the part still ahead.
    /// </summary>
    private string textColorTemplate;

    /// <summary>
    /// First-upcoming word index from the last non-voice redraw; Update skips redrawing while it is
    /// unchanged, and a lyrics change sets it to null to force a redraw.
    /// </summary>
    private int? previousProcessedId = null;

    /// <summary>
    /// Only consulted for non-voice instruments; voice visibility ignores it.
    /// </summary>
    bool preventLyricsVisibility;

    NotationState notationState;
    /// <summary>
    /// Both builders are reused every frame to build the sung and upcoming halves of the current
    /// line.
    /// </summary>
    private StringBuilder strBuilder1 = new StringBuilder();
    private StringBuilder strBuilder2 = new StringBuilder();
    private List<LyricPhraseSlot> lyricPhraseSlots = new List<LyricPhraseSlot>(NumPhraseSlots);
    /// <summary>
    /// Indices into lyricPhrases of phrases seen in the look-ahead window, with no duplicates;
    /// HasBeenSet marks entries already handed to a slot, and the list is kept sorted by index.
    /// </summary>
    private List<LyricPhrase.BufferEntry> lyricPhraseIndexBuffer = new List<LyricPhrase.BufferEntry>();
    private List<LyricPhrase> lyricPhrases;
    private List<TimeRange> lyricPhraseTimeRanges = new List<TimeRange>();
    /// <summary>
    /// Scratch list shared by CheckAndFixPhraseOrder and UpdateSlotOrder; each clears it before
    /// use, and they run one after the other.
    /// </summary>
    private List<int> tempSortingList = new List<int>();
    /// <summary>
    /// Sorted phrase indices of the slots that held a phrase at the last UpdateSlotOrder call; used
    /// to detect when slot orders must be recomputed.
    /// </summary>
    private List<int> slotIndexes = new List<int>(NumPhraseSlots);
    private ExerciseAudioTrack exerciseAudioTrack;
    private TimeSpan playbackPosition;
    private bool progressBarEnabled = false;

    [Inject]
    public void Initialize(NotationState notationState)
    {
        this.notationState = notationState;
    }

    public static void Show()
    {
        CreateInstance();
        Instance.ShowInstance();
    }

    public static void Hide()
    {
        // Hide may be called when no page has been created; it then does nothing.
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Awake()
    {
        base.Awake();

        // The colors are read once here, so changing them after Awake does not affect the rendered
        // text.
        textColorTemplate = "<color=#" + highlightColor.ToHex() + ">{0}</color><color=#" + upcomingWordColor.ToHex() + ">{1}</color>";

        // Pulls the lyrics a loader already announced before this page existed, then subscribes
        // for later changes; without this first call, a page opened after loading would stay
        // empty.
        HandleOnLyricsChanged(LyricsLoader.LastNotifiedLyricsLoaderInstance);
        LyricsLoader.OnLyricsChanged += HandleOnLyricsChanged;

        MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;
        MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
        NotationSwitcher.OnNotationChanged += UpdateLyricsVisibility;
        ChordReminder.OnChordDiagramActivated += PreventLyricsVisibility;
        // recieve event when change mode between karaoke and lyrics
        LyricsModeSwitcher.OnLyricsModeSwitched += UpdateLyricsVisibility;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        LyricsLoader.OnLyricsChanged -= HandleOnLyricsChanged;

        MainGameplayController.OnPracticeModeEnabled -= HandleOnPracticeModeEnabled;
        MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;
        NotationSwitcher.OnNotationChanged -= UpdateLyricsVisibility;
        ChordReminder.OnChordDiagramActivated -= PreventLyricsVisibility;
        LyricsModeSwitcher.OnLyricsModeSwitched -= UpdateLyricsVisibility;
    }

    private void ShowInstance()
    {
        // We need to match width or height for voice lyrics representation.
        CanvasScaler.matchWidthOrHeight = ProfileManager.CurrentInstrument == Instrument.VOICE ? 0f : 1;

        Open();
    }

    private void HandleOnPracticeModeEnabled(bool practiceModeOn)
    {
        // Visibility is recomputed for every instrument, but slot and mask colors only matter in
        // voice mode, so the rest is skipped otherwise.
        UpdateLyricsVisibility();

        if (ProfileManager.CurrentInstrument != Instrument.VOICE)
        {
            return;
        }

        for (int i = 0; i < lyricPhraseSlots.Count; i++)
        {
            lyricPhraseSlots[i].SetPracticeModeColors(practiceModeOn);
        }

        phraseSlotMask.SetPracticeModeColors(practiceModeOn);
        // Progress is cleared so the mask does not keep the fill from before the switch.
        UpdateCurrentPhraseProgress(forceReset: true);
    }

    private void HandleOnSongRestarted()
    {
        if (ProfileManager.CurrentInstrument != Instrument.VOICE)
        {
            return;
        }

        // Playback jumps back on restart, so the buffer is re-sorted with every entry marked
        // unassigned and all slots are freed; AddNewPhrasesToSlots then refills the slots from the
        // start of the buffer.
        ReorderPhraseIndexBuffer();
        ClearPhraseSlots();
    }

    private void PreventLyricsVisibility(bool prevent)
    {
        preventLyricsVisibility = prevent;
        UpdateLyricsVisibility();
    }

    private void UpdateLyricsVisibility()
    {
        gameObject.SetActive(ShouldShowLyrics());
    }

    private bool ShouldShowLyrics()
    {
        // For voice, only the presence of phrases and the karaoke lyrics mode matter; the
        // chord-diagram, practice-mode and notation checks below apply to other instruments only.
        if (ProfileManager.CurrentInstrument == Instrument.VOICE)
        {
            bool karaokeModeEnabled = VoiceDisplayOption.VoiceKaraokeLyricsMode == VoiceLyricsMode.Karaoke;
            return lyricPhrases != null && lyricPhrases.Count > 0 && karaokeModeEnabled;
        }

        if (preventLyricsVisibility)
        {
            return false;
        }

        bool inPracticeMode = SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode;
        // lyrics are not visible 
        if(inPracticeMode)
        {
            return false;
        }

        if (notationState.IsTopHalfBusyWithGuitarLikeInstrument)
        {
            return false;
        }

        // phrases is set only by the non-voice branch of HandleOnLyricsChanged, and only when the
        // loader has texts.
        return phrases != null && phrases.Count > 0;
    }

    private void HandleOnLyricsChanged(LyricsLoader lyricsLoader)
    {
        this.lyricsLoader = lyricsLoader;
        // Clearing previousProcessedId forces the next non-voice Update to redraw, even if the
        // first upcoming index matches the old one.
        previousProcessedId = null;
        currentLineText.text = string.Empty;
        nextLineText.text = string.Empty;
        phrases = null;
        // The buffer holds indices into the old phrase list, so it is emptied before that list is
        // replaced.
        lyricPhraseIndexBuffer.Clear();

        if (ProfileManager.CurrentInstrument == Instrument.VOICE && lyricsLoader != null)
        {
            lyricPhrases = lyricsLoader.LyricPhrases;
            lyricPhraseTimeRanges = lyricsLoader.LyricTimeRanges;
            lyricsCount = lyricPhrases.Count;
            int maxWordsPerSlot = 0;
            for (int i = 0; i < lyricPhrases.Count; i++)
            {
                List<string> lyricPhraseWords = lyricPhrases[i].Words;
                maxWordsPerSlot = lyricPhraseWords.Count > maxWordsPerSlot ? lyricPhraseWords.Count : maxWordsPerSlot;
            }

            // Example: if the longest phrase has 5 words, each slot is sized for 5 words plus 4
            // separating spaces, giving 9.
            int spacingsForOneSlot = maxWordsPerSlot * 2 - 1; // maximum number of words + spaces separating the words for one lyric phrase
            bool practiceMode = SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode;

            // Slots are rebuilt on every voice lyrics change so their size fits the new longest
            // phrase.
            for (int i = 0; i < lyricPhraseSlots.Count; i++)
            {
                Destroy(lyricPhraseSlots[i].gameObject);
            }
            lyricPhraseSlots.Clear();

            for (int i = 0; i < NumPhraseSlots; i++)
            {
                LyricPhraseSlot phraseSlot = Instantiate(phraseSlotProto);
                phraseSlot.Initialize(CurrentLinePosition, CurrentPhraseFontSize, NextPhraseFontSize, spacingsForOneSlot, practiceMode, phraseSlotRoot);
                lyricPhraseSlots.Add(phraseSlot);
            }

            phraseSlotMask.SetPracticeModeColors(practiceMode);
            phraseSlotMask.SetFontSize(CurrentPhraseFontSize);
            phraseSlotMask.SetPosition(CurrentLinePosition);
        }
        else if (lyricsLoader != null && lyricsLoader.LyricTexts.Count > 0)
        {
            // Non-voice phrases are joined word texts, one string per phrase start id; lyricsCount
            // then counts phrases, not words.
            List<int> phraseIds = lyricsLoader.LyricPhraseIds;
            phrases = LyricsLoader.GetPhraseTexts(phraseIds, lyricsLoader.LyricTexts);
            lyricsCount = phrases.Count;
        }

        // Both modes read playback time from this track, which is fetched again on every lyrics
        // change.
        exerciseAudioTrack = SingleTrackPlayer.GetFirstTrack();
        UpdateLyricsVisibility();
    }

    private void UpdateVoice()
    {
        if (lyricPhrases.Count == 0)
        {
            return;
        }

        // Sampled once so every step in this frame uses the same playback time.
        playbackPosition = exerciseAudioTrack.CurrentPlaybackPositionInAir;

        TimeRange lookAheadRange = TimeRange.FromStartAndDuration(playbackPosition, TimeSpan.FromSeconds(NextLyricLookAheadSeconds));
        AddNewPhrasesToBuffer(lookAheadRange);
        // The order of steps matters: new phrases are added first, the buffer is then checked for
        // sort order, passed phrases are removed, and only then is a free slot filled.
        CheckAndFixPhraseOrder();
        RemoveOldPhrases(lookAheadRange);
        AddNewPhrasesToSlots();

        UpdateCurrentPhraseProgress();
    }

    private void UpdateCurrentPhraseProgress(bool forceReset = false)
    {
        if(forceReset)
        {
            phraseSlotMask.SetProgress(0f);
            return;
        }

        // Only an occupied slot flagged as current drives the mask; if none is, the mask keeps its
        // last phrase until the timeout below.
        foreach (LyricPhraseSlot phraseSlot in lyricPhraseSlots)
        {
            if (!phraseSlot.IsFree && phraseSlot.IsCurrentPhrase)
            {
                phraseSlotMask.SetPhrase(phraseSlot.Phrase.PhraseString, phraseSlot.GetWidth());

                // While the slot is moving, the mask shows no progress; progress from the playback
                // position is applied only once the slot has stopped.
                if (phraseSlot.IsMoving == false)
                {
                    phraseSlotMask.SetProgress(phraseSlot.GetProgress(playbackPosition));
                }
                else
                {
                    phraseSlotMask.SetProgress(0.0f);
                }

                if (progressBarEnabled)
                {
                    phraseSlot.UpdateProgressBar(playbackPosition);

                    float progress = phraseSlot.GetProgress(playbackPosition);
                    float width = phraseSlot.GetWidth();
                    progressBar.SetWidth(width);
                    progressBar.SetProgress(progress);
                }
            }
        }

        // If more than two seconds of real time have passed since the mask's LastUpdateTimeStamp,
        // its progress is reset to zero.
        if (Time.realtimeSinceStartup - phraseSlotMask.LastUpdateTimeStamp > 2f)
        {
            phraseSlotMask.SetProgress(0f);
        }
    }

    private void AddNewPhrasesToBuffer(TimeRange lookAheadRange)
    {
        // Each call checks every phrase against the window, and the Any check keeps at most one
        // buffer entry per phrase index.
        int phraseIndex = 0;

        // Must not assume sorting of lyrics
        while (phraseIndex < lyricsCount)
        {
            if (lookAheadRange.Contains(lyricPhraseTimeRanges[phraseIndex].Start)
                && !lyricPhraseIndexBuffer.Any(i => i.Value == phraseIndex))
            {
                lyricPhraseIndexBuffer.Add(new LyricPhrase.BufferEntry(phraseIndex));
            }

            phraseIndex++;
        }
    }

    private void RemoveOldPhrases(TimeRange lookAheadRange)
    {
        // Walks backwards so that removing an entry does not shift the entries still to be
        // visited.
        for (int i = lyricPhraseIndexBuffer.Count - 1; i >= 0; i--)
        {
            LyricPhrase.BufferEntry entry = lyricPhraseIndexBuffer[i];
            int index = entry.Value;
            // A phrase is dropped only when its end and start both lie outside the window and it
            // contains neither window edge; a phrase still being sung contains the window start
            // and is kept.
            if (!lookAheadRange.Contains(lyricPhraseTimeRanges[index].End))
            {
                if (!lookAheadRange.Contains(lyricPhraseTimeRanges[index].Start)
                    && !lyricPhraseTimeRanges[index].Contains(lookAheadRange.Start)
                    && !lyricPhraseTimeRanges[index].Contains(lookAheadRange.End))
                {
                    // phrase has passed
                    lyricPhraseIndexBuffer.Remove(entry);

                    // free its slot
                    int slot = lyricPhraseSlots.FindIndex(s => s.PhraseIndex == index);
                    if (slot >= 0)
                    {
                        lyricPhraseSlots[slot].FreeSlot();
                    }

                    // Each removal recomputes slot orders so the remaining phrases move up; for
                    // example, if slots holding phrases 5 and 6 lose 5, the slot with 6 gets order
                    // 0.
                    UpdateSlotOrder();
                }
            }
        }
    }

    // Reorders the phrase buffer and clears the slots if the buffered phrases are not sorted.
    private void CheckAndFixPhraseOrder()
    {
        // Example: buffer 3, 5, 4 sorts to 3, 4, 5; position 1 differs, so the buffer is reordered
        // and every slot is freed.
        tempSortingList.Clear();

        for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
        {
            int sortByIndex = lyricPhraseIndexBuffer[i].Value;
            tempSortingList.Add(sortByIndex);
        }

        tempSortingList.Sort();

        for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
        {
            if (tempSortingList[i] != lyricPhraseIndexBuffer[i].Value)
            {
                ReorderPhraseIndexBuffer();
                ClearPhraseSlots();

                // Breaking the loop so that we don't keep sorting over and over...
                break;
            }
        }
    }

    private void ReorderPhraseIndexBuffer()
    {
        // OrderBy builds a new list, so the field is replaced rather than sorted in place.
        lyricPhraseIndexBuffer = lyricPhraseIndexBuffer.OrderBy(i => i.Value).ToList();

        for(int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
        {
            // Every entry is marked unassigned because both callers free all slots right after
            // this reorder.
            lyricPhraseIndexBuffer[i].HasBeenSet = false;
        }
    }

    private void ClearPhraseSlots()
    {
        for (int i = 0; i < lyricPhraseSlots.Count; i++)
        {
            lyricPhraseSlots[i].FreeSlot();
        }

        // Mask progress is reset along with the slots so no fill remains for a phrase that is no
        // longer shown.
        UpdateCurrentPhraseProgress(forceReset: true);
    }

    private void UpdateSlotOrder()
    {
        // 0. Check if we need to... update slot order.
        tempSortingList.Clear();
        // The previous snapshot is copied out before slotIndexes is rebuilt, so the two can be
        // compared.
        tempSortingList.AddRange(slotIndexes);

        slotIndexes.Clear();

        for (int i = 0; i < lyricPhraseSlots.Count; i++)
        {
            if (lyricPhraseSlots[i].PhraseIndex.HasValue)
            {
                slotIndexes.Add(lyricPhraseSlots[i].PhraseIndex.Value);
            }
        }

        slotIndexes.Sort();

        // Orders are reassigned only when the set of shown phrase indices has changed since the
        // last call.
        if (slotIndexes.SequenceEqual(tempSortingList))
        {
            return;
        }

        for (int i = 0; i < lyricPhraseSlots.Count; i++)
        {
            if (lyricPhraseSlots[i].IsFree)
            {
                continue;
            }

            if (lyricPhraseSlots[i].PhraseIndex.HasValue)
            {
                // A slot's order is the rank of its phrase among the shown phrases, so the lowest
                // phrase index gets order 0.
                int newOrder = slotIndexes.IndexOf(lyricPhraseSlots[i].PhraseIndex.Value);
                lyricPhraseSlots[i].SetOrder(newOrder);
            }
        }
    }

    private void AddNewPhrasesToSlots()
    {
        for (int i = 0; i < lyricPhraseIndexBuffer.Count; i++)
        {
            if(lyricPhraseIndexBuffer[i].HasBeenSet)
            {
                continue;
            }

            // At most one phrase is assigned per call because of the break below; with two free
            // slots and two new phrases, the second is placed on the next frame.
            LyricPhraseSlot phraseSlot = lyricPhraseSlots.FirstOrDefault(s => s.IsFree);
            if (phraseSlot != null)
            {
                int phraseId = lyricPhraseIndexBuffer[i].Value;
                // The new phrase's order is the number of slots already in use, so it is placed
                // after the phrases already shown.
                int currentSlotOrder = lyricPhraseSlots.FindAll(s => !s.IsFree).Count;
                LyricPhrase lyrics = lyricPhrases[phraseId];

                phraseSlot.SetPhrase(lyrics, phraseId);
                phraseSlot.SetOrder(currentSlotOrder);

                lyricPhraseIndexBuffer[i].HasBeenSet = true;

                break;
            }
        }
    }

    void Update()
    {
        // Voice mode takes the slot path every frame and never reaches the text rendering below.
        if (ProfileManager.CurrentInstrument == Instrument.VOICE)
        {
            UpdateVoice();
            return;
        }

        if (phrases == null)
        {
            return;
        }

        List<TimeSpan> times = lyricsLoader.LyricTimes;
        int numTimes = times.Count;
        // BinarySearch needs LyricTimes in ascending order, and an exact hit counts that word as
        // already sung. Example: times 1s, 2s, 3s at 2.5s give ~2, so words 0 and 1 are sung; at
        // exactly 2s, the hit at 1 also yields 2.
        int index = times.BinarySearch(exerciseAudioTrack.CurrentPlaybackPositionInAir);
        int firstUpcomingIndex = ~index;
        if (index >= 0)
        {
            firstUpcomingIndex = index + 1;
        }

        // Redraws only when the first upcoming word changes.
        if (previousProcessedId != null && previousProcessedId == firstUpcomingIndex)
        {
            // No need to redraw.
            return;
        }

        previousProcessedId = firstUpcomingIndex;

        List <int> phraseIds = lyricsLoader.LyricPhraseIds;
        // An exact hit means the upcoming word starts that phrase; otherwise the complement gives
        // the first phrase starting after it, and the current phrase is the one before. Example:
        // starts 0, 3, 7 and upcoming word 5 give ~2, so phrase 1 (words 3 to 6) is current;
        // upcoming word 3 gives hit 1, so phrase 0 stays current, fully sung.
        int phraseIdsIndex = phraseIds.BinarySearch(firstUpcomingIndex);
        int firstUpcomingPhraseIdIndex = ~phraseIdsIndex;
        if (phraseIdsIndex >= 0)
        {
            firstUpcomingPhraseIdIndex = phraseIdsIndex;
        }

        int currentPhraseIndex = firstUpcomingPhraseIdIndex - 1;
        // This happens before the first word of the first phrase is reached; only the next line is
        // shown then.
        if (currentPhraseIndex < 0)
        {
            // There is no current phrase to show.
            currentLineText.text = string.Empty;

            // hide the current line text.
            currentLine.SetActive(false);
        }
        else
        {
            // The phrase events are anchored to end of phrase, so we need draw 2 phrases at the same time.
            List<string> texts = lyricsLoader.LyricTexts;
            int currPhraseFirstIndex = phraseIds[currentPhraseIndex];
            int nextPhraseFirstIndex = numTimes; // Default to while-level phrase end.
            // phrases has one entry per phrase id, so this compares against the phrase count.
            if (firstUpcomingPhraseIdIndex < phrases.Count)
            {
                // There is a next phrase, use its first index as max.
                nextPhraseFirstIndex = phraseIds[firstUpcomingPhraseIdIndex];
            }

            // Separate to strings, snarled phrases might want to draw them differently.
            strBuilder1.Length = 0;
            // Words from the phrase start up to, but not including, the first upcoming word form
            // the sung part; the rest, up to the next phrase start, forms the upcoming part.
            // Either part may be empty.
            for (int j = currPhraseFirstIndex; j < firstUpcomingIndex; ++j)
            {
                strBuilder1.Append(texts[j]);
                strBuilder1.Append(' ');
            }

            strBuilder2.Length = 0;
            for (int j = firstUpcomingIndex; j < nextPhraseFirstIndex; ++j)
            {
                strBuilder2.Append(texts[j]);
                strBuilder2.Append(' ');
            }

            // string.Format calls ToString on each builder, giving the sung words in the highlight
            // color followed by the upcoming words.
            currentLineText.text = string.Format(textColorTemplate, strBuilder1, strBuilder2);

            // restore after hiding
            currentLine.SetActive(true);
        }
        // The next line shows the phrase after the current one as plain text, or is hidden when
        // the current phrase is the last one.
        if (firstUpcomingPhraseIdIndex < phrases.Count)
        {
            nextLineText.text = phrases[firstUpcomingPhraseIdIndex];

            // restore after hiding
            nextLine.gameObject.SetActive(true);
        }
        else
        {
            // There is no next phrase to show.
            nextLineText.text = string.Empty;

            // hide the next line
            nextLine.gameObject.SetActive(false);
        }
    }
}
