/*
 * Drives a search box with a cancel button and a filter button, forwarding events to callbacks
 * that the owning page supplies through InjectDependencies. Text changes switch an active state.
 * Going inactive clears the text, fires the reset callback and rewrites the placeholder; going
 * active keeps the box focused. When editing ends, a short delayed call drops focus and hands the
 * phrase to the search callback, unless the filter page is visible. On Awake the field animates to
 * full width, then enables filtering, fills the placeholder and focuses the box.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SearchInputField : MonoBehaviour
{
    [SerializeField]
    RectTransform inputFieldWrapperTransform;
    [SerializeField]
    NativeEditBox inputField;
    [SerializeField]
    Text inputFieldPlaceHolder;
    [SerializeField]
    LayoutElement inputFieldLayoutElement;
    [SerializeField]
    Button searchCancelButton;
    [SerializeField]
    GameObject filterPlaceholder;
    [SerializeField]
    Button filterButton;
    [SerializeField]
    ButtonHighlighter filterButtonHighlight;

    /// <summary>
    /// Any of the three callbacks may be null; each call site checks for null before invoking.
    /// </summary>
    Action resultResetCallback;
    Func<string, bool> resultSearchCallback;
    Action showFiltersCallback;

    /// <summary>
    /// Starts false, so a first SetSearchActive(false) returns early without clearing text or
    /// resetting results.
    /// </summary>
    bool isSearchActive;

    const float SearchPhraseUpdateDelay = 0.1f;
    /// <summary>
    /// Used as DOTween durations in seconds: longer when widening, shorter when shrinking.
    /// </summary>
    const float InputInAnimationSpeed = 0.5f;
    const float InputOutAnimationSpeed = 0.15f;

    /// <summary>
    /// Keyed by instrument and shared by every instance; an instrument with no entry gets the
    /// placeholder without a count.
    /// </summary>
    static Dictionary<Instrument, int?> publicSongCountsOnInstruments = new Dictionary<Instrument, int?>();

    public string SearchPhrase
    {
        get { return inputField.text; }
    }

    bool IsNoPublicSongCountOnInstrument
    {
        // True when the current instrument has no entry, or its entry is null.
        get { int? count; publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument, out count); return !count.HasValue; }
    }

    public void InjectDependencies(Func<string, bool> resultSearchCallback, Action resultResetCallback, Action showFiltersCallback)
    {
        this.resultSearchCallback = resultSearchCallback;
        this.resultResetCallback = resultResetCallback;
        this.showFiltersCallback = showFiltersCallback;
    }

    public void SetSearchActive(bool isActive)
    {
        // Returns early when nothing changes, so typing that keeps the text non-empty does not
        // refocus or reset anything.
        if (isSearchActive == isActive)
        {
            return;
        }

        isSearchActive = isActive;

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(isActive);
        }
        
        if (!isActive)
        {
            inputField.text = string.Empty;

            if (resultResetCallback != null)
            {
                // TopSearchMenuPage passes its ResetResultList here, which hides the collection
                // menu and clears search results.
                resultResetCallback();
            }
            InsertPublicSongCountToPlaceholderText();
        }
        else
        {
            //Still "Focus" the cursor so running auto completion block is not shown.
            SetSearchFieldInFocus(true);
        }
    }

    bool RefreshSearchPhrase()
    {
        // Focus is dropped before querying. The result is whatever the search callback returns, or
        // false when there is none; TopSearchMenuPage's callback returns false for an unchanged
        // phrase.
        var searchPhrase = inputField.text;

        SetSearchFieldInFocus(false);

        if (resultSearchCallback != null)
        {     
            return resultSearchCallback(searchPhrase);
        }

        return false;
    }

    public virtual void OnSearchPhraseChanged(string searchPhrase)
    {
        // Null or empty text deactivates search and clears results; any other text activates it.
        SetSearchActive(!string.IsNullOrEmpty(searchPhrase));
    }

    public virtual void OnSearchPhraseEndEdit()
    {       
        this.DelayedCall(SearchPhraseUpdateDelay, () =>
        {
            // The check runs only after the delay, so a filter page that becomes visible in that
            // time cancels the query.
            if (MenuPage<SongFilterMenuPage>.Visible.Value)
            {
                // Just hide the native edit box. In this case no need to query.
                return;
            }

            RefreshSearchPhrase();           
        });
    }

    void SetSearchFieldInFocus(bool isInFocus)
    {
        inputField.SetFocus(isInFocus);
    }

    public void ShowFilters()
    {
        if (showFiltersCallback != null)
        {
            showFiltersCallback();
        }
    }

    public void HighlightFilters(bool highlight)
    {
        filterButtonHighlight.Highlight(highlight);
    }

    void SetFilteringActive(bool isActive)
    {
        filterButton.gameObject.SetActive(isActive);
    }

    public void ResizeInputField(bool shrinkField = false, Action onComplete = null)
    {
        float inputFieldAnimationSpeed = shrinkField ? InputOutAnimationSpeed : InputInAnimationSpeed;
        // Shrinking moves the left anchor to 0.7 of the parent's width; widening returns it to 0.
        float achorXposition = shrinkField ? 0.7f : 0.0f;
        if (shrinkField)
        {
            //Filter placeholder needs to be hiden faster than input box resizing animation, so that it doesn't look bad
            filterPlaceholder.SetActive(false);
        }
        // The filter button is hidden in both directions and comes back only through
        // OnInputFieldReady.
        SetFilteringActive(false);
        inputFieldWrapperTransform.DOAnchorMin(new Vector2(achorXposition, 1f), inputFieldAnimationSpeed).SetEase(Ease.InOutExpo).OnUpdate(() =>
        {
            // Reapplying the left offset on every tween frame keeps a 100-unit inset while the
            // anchor moves.
            inputFieldWrapperTransform.offsetMin = new Vector2(100f, inputFieldWrapperTransform.offsetMin.y);
        }).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    void Awake()
    {
        searchCancelButton.gameObject.SetActive(false);
        inputFieldPlaceHolder.text = string.Empty;
        // Starts the widening tween; OnInputFieldReady runs when it completes.
        ResizeInputField(false, OnInputFieldReady);
    }

    void OnInputFieldReady()
    {
        SetFilteringActive(true);
        UpdateSongCounts();
        SetSearchFieldInFocus(true);
    }

    void InsertPublicSongCountToPlaceholderText()
    {
        int? count;
        if (publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument, out count))
        {
            // For example, a count of 1200 yields "Search from 1200 songs by artist, title or user
            // name".
            inputFieldPlaceHolder.text = string.Format("Search from {0} songs by artist, title or user name", count);
        }
        else
        {
            inputFieldPlaceHolder.text = string.Format("Search for songs by artist, title or user name");
        }
    }

    void UpdateSongCounts()
    {
        InsertPublicSongCountToPlaceholderText();
    }
}
