using Privaren.Utilities;
using DG.Tweening;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This represents one lyrical line. 
/// </summary>
public class LyricPhraseSlot : MonoBehaviour
{
    #region Lyrics' line colors

    public static readonly Color32 PerformModeLyricsColor = new Color32(85, 123, 66, 255);
    public static readonly Color32 PracticeModeLyricsColor = new Color32(67, 118, 176, 255);
    public static readonly Color32 ShowingPopupLyricsColor = new Color32(84, 89, 97, 255);

    #endregion Lyrics' line colors

    #region Prefab references

    [SerializeField]
    RectTransform rect;
    [SerializeField]
    Font currentPhraseFont;
    [SerializeField]
    Font nextPhrasesFont;
    [SerializeField]
    LyricPhraseWordSlot wordSlot;
    [SerializeField]
    Ease ease;

    #endregion Prefab references

    #region Public properties

    /// <summary>
    /// Pooled line view. Word slots alternate word, space, word, so word i lives in slot 2*i.
    /// </summary>
    public bool IsCurrentPhrase { get; private set; }
    public int? PhraseIndex { get; private set; }
    public bool IsMoving { get; private set; }
    public LyricPhrase Phrase { get; private set; }
    public bool IsFree { get; private set; }

    #endregion Public properties

    #region Tween parameters

    [SerializeField]
    float tweenTime = 0.25f;

    /// <summary>
    /// Order n places the line n*70 below the current line and scales it by 1-0.2n. For example,
    /// order 2 sits 140 lower at scale 0.6, and order 5 reaches scale 0.
    /// </summary>
    const float NextLinePositionDifference = 70f;
    const float NextLineScaleMultiplier = 0.2f;
    float currentLinePosition;
    int nextPhraseFontSize;
    int currentPhraseFontSize;

    #endregion Tween parameters

    #region Private properties

    float progress;

    List<LyricPhraseWordSlot> wordSlots = new List<LyricPhraseWordSlot>();

    readonly Dictionary<LyricColorPalette, Color> colorPalettes = new Dictionary<LyricColorPalette, Color>
    {
        {LyricColorPalette.Default, PerformModeLyricsColor},
        {LyricColorPalette.PracticeMode, PracticeModeLyricsColor},
        {LyricColorPalette.ShowingPopup, ShowingPopupLyricsColor}
    };

    #endregion Private properties

    #region Public methods

    /// <summary>
    /// Sets up initial state and creates children slots.
    /// </summary>
    public void Initialize(float linePosition, int currentFontSize, int nextFontSize, int wordSlotAmount, LyricColorPalette colorPalette, RectTransform parent)
    {
        currentLinePosition = linePosition;
        currentPhraseFontSize = currentFontSize;
        nextPhraseFontSize = nextFontSize;

        rect.SetParent(parent);

        CreateWordSlots(wordSlotAmount);
        SetColorPalette(colorPalette);
        // Freeing after creation gives the new slots the next-line font, hides them and resets the
        // rect.
        FreeSlot();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets all values.
    /// </summary>
    public void FreeSlot()
    {
        for (int i = 0; i < wordSlots.Count; i++)
        {
            wordSlots[i].SetFont(nextPhrasesFont);
            wordSlots[i].SetFontSize(nextPhraseFontSize);
            wordSlots[i].FreeSlot();
        }
        ResetRect();
        IsFree = true;
        IsCurrentPhrase = false;
        PhraseIndex = null;
        progress = 0f;
    }

    public void SetColorPalette(LyricColorPalette colorPalette)
    {
        for (int i = 0; i < wordSlots.Count; i++)
        {
            // Throws for a LyricColorPalette that has no palette entry.
            wordSlots[i].SetColor(colorPalettes[colorPalette]);
        }
    }

    /// <summary>
    /// Creates word slots. One of this needs to be  as many as there are words and spaces in a phrase.
    /// </summary>
    /// <param name="wordSlotAmount">Slot amount.</param>
    void CreateWordSlots(int wordSlotAmount)
    {
        // The slot count is fixed here. SetPhrase needs at least 2*words-1 slots.
        for (int i = 0; i < wordSlotAmount; i++)
        {
            var newWordSlot = Instantiate(wordSlot);
            newWordSlot.Initialize(rect);
            wordSlots.Add(newWordSlot);
        }
    }

    /// <summary>
    /// Sets font sizes that are used for current and next phrases.
    /// </summary>
    /// <param name="currentFontSize">Current font size.</param>
    /// <param name="nextFontSize">Next font size.</param>
    void SetFontSizes(int currentFontSize, int nextFontSize)
    {
        currentPhraseFontSize = currentFontSize;
        nextPhraseFontSize = nextFontSize;
    }

    /// <summary>
    /// Sets the phrase.
    /// </summary>
    /// <param name="phrase">Phrase.</param>
    /// <param name="index">Index.</param>
    public void SetPhrase(LyricPhrase phrase, int index)
    {
        Phrase = phrase;
        PhraseIndex = index;
        IsFree = false;

        // For example, 3 words use 5 slots: word, space, word, space, word. Slots past that are
        // not cleared here, so reuse needs FreeSlot first.
        var totalSlots = (Phrase.Words.Count * 2) - 1;
        for (int i = 0; i < Phrase.Words.Count; i++)
        {
            var wordSlotIndex = i * 2;
            var word = Phrase.Words[i];

            wordSlots[wordSlotIndex].SetWord(word);

            // count check needed to prevent final slot from getting space added to its width...
            if (wordSlotIndex + 1 < totalSlots)
            {
                wordSlots[wordSlotIndex + 1].SetWord(" ");
            }
        }
    }

    /// <summary>
    /// Calculates "karaoke style" progress value, which is relative to current playback position compared to the phrase's duration.
    /// </summary>
    /// <returns>The progress.</returns>
    public float GetProgress(TimeSpan playbackPosition)
    {
        // When no word range contains the position, the last computed value is returned, so the
        // highlight holds between words. If ranges overlap, the last match wins.
        for (int i = 0; i < Phrase.TimeRanges.Count; i++)
        {
            var range = Phrase.TimeRanges[i];
            if (Privaren.Utilities.Range.Contains(range, playbackPosition))
            {
                var currWordIndex = i * 2; // indices of spaces must be skipped

                var currentSlotPhraseWidth = GetWidth();
                var finishedWordsAlongPhraseTotalPhraseWidth =
                    GetPhraseWidth(currWordIndex); // self index parameter is needed, because count of words and gameobjects in phrase is not the same

                // For example, a range of 2.0–3.0 s at 2.5 s gives 0.5. With word width 100, 300
                // of finished width and a line width of 800, the result is (50+300)/800 = 0.4375.
                var progressOfCurrentWord = (playbackPosition - range.Start).ToSeconds() /
                                             (range.Duration).ToSeconds();
                var currentSlotWidth = wordSlots[currWordIndex].GetWidth();
                var currentWordProgressValue = progressOfCurrentWord * currentSlotWidth;

                progress = (currentWordProgressValue + finishedWordsAlongPhraseTotalPhraseWidth) /
                            currentSlotPhraseWidth;
            }
        }
        return progress;
    }

    float GetPhraseWidth(int? selfIndex = null)
    {
        float totalWidth = 0f;
        // The argument counts slots, spaces included, not words. Inactive slots add no width.
        int phraseLength = selfIndex != null ? (int)selfIndex : wordSlots.Count;

        for (int i = 0; i < phraseLength; i++)
        {
            if (!wordSlots[i].gameObject.activeSelf)
            {
                continue;
            }

            totalWidth += wordSlots[i].GetWidth();
        }
        return totalWidth;
    }

    public float GetWidth()
    {
        return rect.GetSizeDeltaX();
    }

    #endregion Public methods

    #region Movement

    void ChangeFont(Font newFont)
    {
        for (int i = 0; i < wordSlots.Count; i++)
        {
            wordSlots[i].SetFont(newFont);
        }
    }

    /// <summary>
    /// Sets the order this phrase is rendered among other phrases.
    /// </summary>
    /// <param name="newOrder">New order.</param>
    public void SetOrder(int newOrder)
    {
        // Order 0 is the current line, which gets the larger font and size.
        IsCurrentPhrase = newOrder == 0;
        Font newFont;
        var newFontSize = nextPhraseFontSize;

        if (IsCurrentPhrase)
        {
            newFont = currentPhraseFont;
            newFontSize = currentPhraseFontSize;
        }
        else
        {
            newFont = nextPhrasesFont;
        }

        ChangeFont(newFont);

        var newYPosition = currentLinePosition - (newOrder * NextLinePositionDifference);
        var newScaleValue = 1 - (newOrder * NextLineScaleMultiplier);

        StartTransitionTweens(newYPosition, newScaleValue, newFontSize);
    }

    void StartTransitionTweens(float newYPosition, float newScaleValue, int newFontSize)
    {
        IsMoving = true;

        // Scale and position share the same duration and ease. The font size is set at once rather
        // than tweened.
        rect.DOScale(new Vector3(newScaleValue, newScaleValue), tweenTime)
            .SetEase(ease);

        for (int i = 0; i < wordSlots.Count; i++)
        {
            var word = wordSlots[i].Text;
            word.fontSize = newFontSize;
        }

        // IsMoving clears only when the position tween completes.
        rect.DOAnchorPosY(newYPosition, tweenTime)
            .SetEase(ease)
            .OnComplete(() =>
            {
                IsMoving = false;
            });
    }

    void ResetRect()
    {
        rect.anchoredPosition = Vector2.zero;
        // Freed slots wait at the origin at half scale.
        rect.localScale = new Vector3(0.5f, 0.5f);
    }

    #endregion Movement
}
