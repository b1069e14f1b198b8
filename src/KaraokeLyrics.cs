using System.Text;
using System.Collections.Generic;
using LanleTor;
using OverLib.Utilities;
using P31RestKit;
using UnityEngine;

public class KaraokeLyrics : MonoBehaviour
{
    #region Inspector Settings

    public Color HighlightColor;
    public Color UpcomingWordColor;

    public UILabel CurrentLyricsLine;
    public UILabel NextLyricsLine;

    public UISprite CurrentLineBg;
    public UISprite NextLineBg;

    #endregion // Inspector Settings

    private LyricsLoader lyricsLoader;
    private List<string> phrases;
    /// <summary>
    /// Holds the next-term index last rendered. It is reset to -1 whenever lyrics change, so the
    /// first Update after a change always redraws.
    /// </summary>
    private int previousProcessedId = -1; // only update on changes
    private string upcomingColorStr;
    private string highlightColorStr;

    #region Event Handlers

    private void Start()
    {
        // update with the last loader
        HandleOnLyricsChanged(LyricsLoader.LastNotifiedLyricsLoaderInstance);

        // register for future changes
        LyricsLoader.OnLyricsChanged += HandleOnLyricsChanged;
        MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;
        NotationVisibility.OnNotationChanged += UpdateLyricsVisibility;
    }

    private void OnEnable()
    {
        // The NGUI colour prefixes are built here rather than in Start, so colour changes are
        // picked up each time the component is re-enabled.
        highlightColorStr = "[b][" + LabelColorText.EncodeColor(HighlightColor) + "]";
        upcomingColorStr = "[" + LabelColorText.EncodeColor(UpcomingWordColor) + "]";
        UpdateLyricsVisibility();
    }

    private void OnDestroy()
    {
        LyricsLoader.OnLyricsChanged -= HandleOnLyricsChanged;
        MainGameplayController.OnPracticeModeEnabled -= HandleOnPracticeModeEnabled;
        NotationVisibility.OnNotationChanged -= UpdateLyricsVisibility;
    }   

    private void HandleOnPracticeModeEnabled(bool enabled)
    {
        UpdateLyricsVisibility();
    }

    #endregion // Event Handlers

    private void UpdateLyricsVisibility()
    {
        bool isPractice = SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode;
        bool isBilingual = NotationVisibility.CurrentVisibleNotations == NotationVisibility.NotationLanguageFlags.TabAndStaff;
        bool isLyricsVisible = !isPractice && !isBilingual;

        CurrentLyricsLine.enabled = isLyricsVisible;
        NextLyricsLine.enabled = isLyricsVisible;
        CurrentLineBg.gameObject.SetActive(isLyricsVisible);
        NextLineBg.gameObject.SetActive(isLyricsVisible);
    }

    private void HandleOnLyricsChanged(LyricsLoader newLyricsLoader)
    {
        lyricsLoader = newLyricsLoader;
        previousProcessedId = -1;

        // default label values
        CurrentLyricsLine.text = string.Empty;
        NextLyricsLine.text = string.Empty;

        // hide lyrics if no lyrics are available
        phrases = null;
        if (lyricsLoader == null)
        {
            // Deactivating the object also stops Update. Start's subscriptions stay in place, so a
            // later loader can reactivate it.
            gameObject.SetActive(false);
            return;
        }

        List<string> loaderLyricsTexts = lyricsLoader.LyricTexts;
        if (loaderLyricsTexts.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // compile a list of phrases from the lyrics loader
        List<int> loaderStartPhraseIds = lyricsLoader.LyricPhraseStartIds;
        // phrases is assigned only after both early exits. Update relies on a null value to mean
        // no lyrics.
        phrases = LyricsLoader.GetPhraseTexts(loaderStartPhraseIds, loaderLyricsTexts);
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (phrases == null) return; // quit early if no lyrics were loaded

        // find the last lyric time to realize the current id
        List<System.TimeSpan> loaderTimes = lyricsLoader.LyricTimes;
        int loaderTermsCount = loaderTimes.Count;
        ExerciseAudioTrack audioTrack = AudioTrackSource.GetBeingUsedAudioTrack();
        int exactTermAtTime = loaderTimes.BinarySearch(audioTrack.CurrentPlaybackPositionInAir);
        // BinarySearch returns the complement of the first later time when no exact match exists,
        // so ~result is the index of the next lyric not yet reached. E.g. times [0s,2s,4s] at 3s
        // gives -3, which maps to 2.
        int nextTermIdAtTime = ~exactTermAtTime; // bitwise inverse conversion for next index
        if (exactTermAtTime >= 0)
        {
            // An exact hit means that lyric is already being sung, so the next term is the one
            // after it.
            nextTermIdAtTime = exactTermAtTime + 1; // accurate timing
        }

        // if we are in the same loop, no need to update
        if (previousProcessedId == nextTermIdAtTime)
        {
            return;
        }
        previousProcessedId = nextTermIdAtTime;

        // get the current phrase index
        List<int> loaderStartPhraseIds = lyricsLoader.LyricPhraseStartIds;
        // Phrase start ids are searched by term index, not time. An exact match means
        // nextTermIdAtTime begins a phrase, so that phrase is treated as the next line and the
        // current line is the one before it.
        int lastStartPhraseId = loaderStartPhraseIds.BinarySearch(nextTermIdAtTime);

        int nextStartPhraseId = ~lastStartPhraseId; // binary search is an inverse bit pattern
        if (lastStartPhraseId >= 0)
        {
            nextStartPhraseId = lastStartPhraseId; // can index directly
        }
        // E.g. starts [0,4,9] with term 6 gives ~(-3) = 2, so the current line is phrase 1,
        // covering terms 4..8.
        int currentStartLyricIndex = nextStartPhraseId - 1; // 1 logic phrase = 1 line

        // for the very first phrase, there isn't an upcoming phrase
        int phraseCount = phrases.Count;
        // Before the first word is reached, or when the first phrase starts later than term 0, no
        // line is current yet.
        if (currentStartLyricIndex < 0)
        {
            // hide the lyrics
            CurrentLyricsLine.text = string.Empty;
            CurrentLineBg.enabled = false;
        }
        else
        {
            // get the phrase indexes
            List<string> loaderLyricsTexts = lyricsLoader.LyricTexts;
            int firstLyricIndexOfLine = loaderStartPhraseIds[currentStartLyricIndex];
            // The last phrase has no following start id, so it runs to the end of the lyric terms.
            int endLyricIndexOfLine = loaderTermsCount;
            if (nextStartPhraseId < phraseCount)
            {
                endLyricIndexOfLine = loaderStartPhraseIds[nextStartPhraseId];
            }

            // compile format from the formatted texts
            var sb = new StringBuilder();
            sb.Append(highlightColorStr);
            // Terms before nextTermIdAtTime have already been sung and are drawn in the bold
            // highlight colour. The rest of the line uses the upcoming colour.
            for (int i = firstLyricIndexOfLine; i < nextTermIdAtTime; i++)
            {
                sb.Append(loaderLyricsTexts[i]);
                sb.Append(' ');
            }
            // Closes the bold tag and colour opened by highlightColorStr, so the two colour blocks
            // do not nest.
            sb.Append("[/b][-]");
            sb.Append(upcomingColorStr);
            for (int i = nextTermIdAtTime; i < endLyricIndexOfLine; i++)
            {
                sb.Append(loaderLyricsTexts[i]);
                sb.Append(' ');
            }
            sb.Append("[-]");

            // set the updated label
            CurrentLyricsLine.text = sb.ToString();
            CurrentLineBg.enabled = true;
        }

        // update the next phrase
        if (nextStartPhraseId < phraseCount)
        {
            // show the upcoming lyric phrase
            NextLyricsLine.text = phrases[nextStartPhraseId];
            NextLineBg.enabled = true;
        }
        else
        {
            NextLyricsLine.text = string.Empty;
            NextLineBg.enabled = false;
        }
    }
}
