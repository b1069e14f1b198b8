/*
 * Displays one lyric phrase as a pooled row of word slots. Initialize clones the word-slot prefab
 * a fixed number of times. SetPhrase fills the slots with words separated by one-space slots.
 * SetOrder moves, scales and re-fonts the row according to its place in the queue. GetProgress and
 * UpdateProgressBar convert a playback time into a fraction of the phrase width and a fill amount
 * for the current word. FreeSlot returns the row to its pooled state so it can be given another
 * phrase; the slot list is built only once, so its size caps the longest phrase.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;
using Privaren.Utilities;

public class LyricPhraseSlot : MonoBehaviour
{

    [SerializeField]
    private float tweenTime = 0.25f;

    [SerializeField]
    private RectTransform rect;

    [SerializeField]
    private Font currentPhraseFont;

    [SerializeField]
    private Font nextPhrasesFont;

    [SerializeField]
    private LyricPhraseWordSlot wordSlot;

    [SerializeField]
    private Ease ease;

    private const float NextLinePositionDifference = 70;
    private const float NextLineScaleMultiplier = 0.2f;

    private float currentLinePosition;
    private int nextPhraseFontSize;
    private int currentPhraseFontSize;
    
    private float progress;

    private readonly List<LyricPhraseWordSlot> wordSlots = new List<LyricPhraseWordSlot>();

    public bool IsCurrentPhrase { get; private set; }

    public int? PhraseIndex { get; private set; }

    public bool IsMoving { get; private set; }

    public PhraseLyrics Phrase { get; private set; }

    public bool IsFree { get; private set; }

    /// <summary>
    /// The order matters: the word slots must exist before colors are applied and before FreeSlot
    /// resets them, and the object is activated only after that reset.
    /// </summary>
    public void Initialize(float currentPhrasePosition, int currentPhraseFontSize, int nextPhrasesFontsize, int wordSlotCount, bool isPracticeModeColoring, RectTransform parent)
    {
        currentLinePosition = currentPhrasePosition;
        this.currentPhraseFontSize = currentPhraseFontSize;
        this.nextPhraseFontSize = nextPhrasesFontsize;
        rect.SetParent(parent);
        CreateWordSlots(wordSlotCount);
        SetPracticeModeColors(isPracticeModeColoring);
        FreeSlot();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Freed slots go back to the next-phrase font and size, empty text, zero fill and a hidden
    /// state. The rect returns to the origin at half scale, and progress restarts at 0.
    /// </summary>
    public void FreeSlot()
    {
        foreach (var wordSlot in wordSlots)
        {
            wordSlot.SetFont(nextPhrasesFont);
            wordSlot.SetFontSize(nextPhraseFontSize);
            wordSlot.FreeSlot();
        }

        ResetRect();

        IsFree = true;
        IsCurrentPhrase = false;
        PhraseIndex = null;
        progress = 0;
    }

    public void SetPracticeModeColors(bool isPracticeModeActive)
    {
        foreach (var wordSlot in wordSlots)
        {
            var color = isPracticeModeActive ? ActiveUserSettings.PracticeModeLyrics : ActiveUserSettings.PerformModeLyrics;
            wordSlot.SetColor(color);
        }
    }

    private void SetFontSizes(int currentPhraseFontSize, int nextPhraseFontSize)
    {
        this.currentPhraseFontSize = currentPhraseFontSize;
        this.nextPhraseFontSize = nextPhraseFontSize;
    }

    private void CreateWordSlots(int wordSlotCount)
    {
        for (var i = 0; i < wordSlotCount; i++)
        {
            // Clones the serialized prefab field, which the local variable of the same name hides
            // inside this loop.
            var wordSlot = Instantiate(this.wordSlot);
            wordSlot.Initialize(rect);
            
            wordSlots.Add(wordSlot);
        }
    }

    public void SetPhrase(PhraseLyrics phrase, int phraseIndex)
    {
        Phrase = phrase;
        PhraseIndex = phraseIndex;
        IsFree = false;

        // A phrase of n words uses 2n-1 slots. For example, 3 words fill slots 0, 2 and 4, with
        // spaces in 1 and 3 and no trailing space. The pool must hold at least 2n-1 slots, and any
        // slots after those stay hidden from the last FreeSlot.
        var wordSlotCount = Phrase.Words.Count * 2 - 1;
        for (var i = 0 ; i < Phrase.Words.Count ; i++)
        {
            var index = i * 2;
            var word = Phrase.Words[i];
            wordSlots[index].SetWord(word);

            if (index + 1 < wordSlotCount)
            {
                wordSlots[index + 1].SetWord(" ");
            }
        }
    }
    
    /// <summary>
    /// For the word whose time range holds the given time, progress is (width of the slots before
    /// it + elapsed fraction × its width) / row width. For example, 120 before, a word of 80 at its
    /// midpoint and a row of 400 give (40+120)/400 = 0.4. When no range holds the time, the last
    /// stored value is returned.
    /// </summary>
    public float GetProgress(TimeSpan time)
    {
        for (var i = 0; i < Phrase.TimeRanges.Count; i++)
        {
            var wordTimeRange = Phrase.TimeRanges[i];
            if (wordTimeRange.Contains(time))
            {
                // Time range i belongs to word i, which sits in slot i*2 because spaces fill the
                // odd slots.
                var wordIndex = i * 2;

                var totalWidth = GetWidth();
                // Sums only the active slots before the word, spaces included, so the hidden
                // unused slots add no width.
                var previousWidth = GetPhraseWidth(wordIndex);

                var wordRunRate = (time - wordTimeRange.Start).ToSeconds() / wordTimeRange.Duration.ToSeconds();
                var wordTotalWidth = wordSlots[wordIndex].GetWidth();
                var wordCurrentWidth = wordRunRate * wordTotalWidth;
                progress = (wordCurrentWidth + previousWidth) / totalWidth;
            }
        }

        return progress;
    }

    /// <summary>
    /// Only the word being sung gets a new fill; earlier words keep the last fill they were given.
    /// </summary>
    public void UpdateProgressBar(TimeSpan time)
    {
        for (var i = 0; i < Phrase.TimeRanges.Count; i++)
        {
            var wordTimeRange = Phrase.TimeRanges[i];
            if (wordTimeRange.Contains(time))
            {
                var wordIndex = i * 2;

                var wordRunRate = (time - wordTimeRange.Start).ToSeconds() / wordTimeRange.Duration.ToSeconds();
                wordSlots[wordIndex].SetFillAmount(wordRunRate);
            }
        }
    }

    private float GetPhraseWidth(int? nextPinIndex = null)
    {
        var phraseWidth = 0f;
        // With no index, every slot is summed; otherwise only the slots before that index are.
        var slotsCount = nextPinIndex != null ? nextPinIndex.Value : wordSlots.Count;

        for (var i = 0; i < slotsCount; i++)
        {
            if (!wordSlots[i].gameObject.activeSelf)
            {
                continue;
            }
            
            phraseWidth += wordSlots[i].GetWidth();
        }

        return phraseWidth;
    }

    public float GetWidth()
    {
        return rect.Width();
    }

    private void ChangeFont(Font font)
    {
        for (var i = 0; i < wordSlots.Count; i++)
        {
            wordSlots[i].SetFont(font);
        }
    }

    public void SetOrder(int order)
    {
        IsCurrentPhrase = order == 0;
        
        var font = nextPhrasesFont;
        var fontSize = nextPhraseFontSize;

        if (IsCurrentPhrase)
        {
            font = currentPhraseFont;
            fontSize = currentPhraseFontSize;
        }

        ChangeFont(font);
        
        // Order 0 is the current line. Each further step moves 70 units lower and 0.2 smaller, so
        // order 2 lands at currentLinePosition-140 with scale 0.6.
        var targetPosition = currentLinePosition - order * NextLinePositionDifference;
        var targetScale = 1 - order * NextLineScaleMultiplier;

        StartTransitionTweens(targetPosition, targetScale, fontSize);
    }

    private void StartTransitionTweens(float yTargetPosition, float targetSize, int targetFontSize)
    {
        // IsMoving stays true until the position tween finishes; the scale and font-size tweens
        // run for the same tweenTime.
        IsMoving = true;

        rect.DOScale(new Vector3(targetSize, targetSize), tweenTime).SetEase(ease);

        foreach (var wordSlot in wordSlots)
        {
            var textElement = wordSlot.Text;
            DOTween.To(() => textElement.fontSize, 
                x => textElement.fontSize = x, 
                targetFontSize, tweenTime);
        }

        rect.DOAnchorPosY(yTargetPosition, tweenTime)
            .SetEase(ease).OnComplete(() =>
            {
                IsMoving = false;
            });
    }

    private void ResetRect()
    {
        rect.anchoredPosition = Vector2.zero;
        // A freed slot waits at the origin at half size until SetOrder tweens it into place.
        rect.localScale = new Vector3(0.5f, 0.5f);
    }
}
