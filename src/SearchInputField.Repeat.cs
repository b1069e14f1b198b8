/*
 * A search box that slides open when created and shows a placeholder that depends on the current
 * instrument. It reports typing and finished edits through callbacks supplied by
 * InjectDependencies. Awake starts the opening animation; once it completes, the filter button
 * appears, the placeholder is set and the field takes focus. Typing switches an active state that
 * shows the cancel button. Emptying the field clears the results through the reset callback, while
 * ending an edit runs the search callback after a short delay. Each callback is null-checked, so a
 * missing one is skipped.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SearchInputField : MonoBehaviour
{
    [SerializeField]
    private RectTransform inputFieldWrapperTransform;

    [SerializeField]
    private NativeEditBox inputField;

    [SerializeField]
    private Text inputFieldPlaceHolder;

    [SerializeField]
    private LayoutElement inputFieldLayoutElement;

    [SerializeField]
    private Button searchCancelButton;

    [SerializeField]
    private GameObject filterPlaceholder;

    [SerializeField]
    private Button filterButton;

    [SerializeField]
    private ButtonHighlighter filterButtonHighlight;

    /// <summary>
    /// Seconds to wait after an edit ends before running the search.
    /// </summary>
    private const float SearchPhraseUpdateDelay = 0.1f;
    /// <summary>
    /// Durations in seconds of the opening and closing animations.
    /// </summary>
    private const float InputInAnimationSpeed = 0.5f;
    private const float InputOutAnimationSpeed = 0.15f;
    private Action resultResetCallback;
    private Func<string, bool> resultSearchCallback;
    private Action showFiltersCallback;
    private bool isSearchActive;
    
    /// <summary>
    /// Static, so every instance shares the counts; lookups use ProfileManager.CurrentInstrument.
    /// </summary>
    private static IDictionary<Instrument, int?> publicSongCountsOnInstruments = new Dictionary<Instrument, int?>();

    public string SearchPhrase
    {
        get { return this.inputField.text; }
    }
    
    private bool IsNoPublicSongCountOnInstrument
    {
        get
        {
            int? count = null;
            publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument, out count);
            return !count.HasValue;
        }
    }

    public void InjectDependencies(Func<string, bool> resultSearchCallback, Action resultResetCallback, Action showFiltersCallback)
    {
        this.resultSearchCallback = resultSearchCallback;
        this.resultResetCallback = resultResetCallback;
        this.showFiltersCallback = showFiltersCallback;
    }

    public void SetSearchActive(bool isSearching)
    {
        // Repeated calls with the same state return here, so the reset callback and focus change
        // fire only on a real transition.
        if (this.isSearchActive == isSearching)
            return;

        this.isSearchActive = isSearching;

        if (this.searchCancelButton != null)
            this.searchCancelButton.gameObject.SetActive(isSearching);

        // Example: when the text becomes empty, the field is cleared, results are reset and the
        // placeholder is restored. When "a" is typed, the field only takes focus.
        if (!isSearching)
        {
            this.inputField.text =  string.Empty;
            if (resultResetCallback != null)
                resultResetCallback();
            InsertPublicSongCountToPlaceholderText();

        }
        else
            SetSearchFieldInFocus(true);
    }

    private bool RefreshSearchPhrase()
    {
        var searchPhrase = inputField.text;

        // Focus is dropped before the search runs.
        SetSearchFieldInFocus(false);

        // Returns the callback's result, or false when no callback is set.
        if (resultSearchCallback != null)
            return resultSearchCallback(searchPhrase);
        
        return false;
    }

    public virtual void OnSearchPhraseChanged(string newSearchPhrase)
    {
        // Any non-empty text makes the search active.
        SetSearchActive(!string.IsNullOrEmpty(newSearchPhrase));
    }

    public virtual void OnSearchPhraseEndEdit()
    {
        // The refresh runs 0.1 s later through a coroutine on this component.
        CoroutineExtensions.SafelyStartDelayedCoroutine(
            this,
            SearchPhraseUpdateDelay,
            () =>
        {
            if (MenuPage<SongFilterMenuPage>.Visible.Value)
            return; // Filter menu does the refresh call by itself upon being closed.

            this.RefreshSearchPhrase();
        });
    }

    private void SetSearchFieldInFocus(bool isSearchFieldInFocus)
    {
        this.inputField.SetFocus(isSearchFieldInFocus);
    }

    public void ShowFilters()
    {
        if (showFiltersCallback != null)
            showFiltersCallback();
    }

    public void HighlightFilters(bool highlightSelected)
    {
        this.filterButtonHighlight.Highlight(highlightSelected);
    }

    private void SetFilteringActive(bool isFilteringActive)
    {
        this.filterButton.gameObject.SetActive(isFilteringActive);
    }

    public void ResizeInputField(bool isCancel = false, Action onCompleteCallback = null)
    {
        float moveToX;
        float length;

        // Opening takes 0.5 s to anchorMin.x 0. Cancelling takes 0.15 s to 0.7 and also hides the
        // filter placeholder.
        if (!isCancel)
        {
            length = InputInAnimationSpeed;
            moveToX = 0.0f;
        }
        else
        {
            length = InputOutAnimationSpeed;
            moveToX = 0.7f;
            filterPlaceholder.SetActive(false);
        }
        
        // The filter button stays hidden during both animations; only OnInputFieldReady shows it
        // again, after opening.
        SetFilteringActive(false);
        this.inputFieldWrapperTransform.DOAnchorMin(new Vector2(moveToX, 1.0f), length)
            .SetEase(Ease.InOutExpo)
            .OnUpdate(() =>
            {
                // The left offset is held at 100 on every tween frame while the anchor moves.
                this.inputFieldWrapperTransform.offsetMin =
                new Vector2(100.0f, this.inputFieldWrapperTransform.offsetMin.y);
            })
            .OnComplete(() => { if (onCompleteCallback != null) onCompleteCallback(); });
    }

	private void Awake()
    {
        this.searchCancelButton.gameObject.SetActive(false);

        this.inputFieldPlaceHolder.text = string.Empty;

        // OnInputFieldReady runs when the 0.5 s opening animation completes.
        this.ResizeInputField(onCompleteCallback: this.OnInputFieldReady);
    }

    private void OnInputFieldReady()
    {
        this.SetFilteringActive(true);
        UpdateSongCounts();
        this.SetSearchFieldInFocus(true);
    }
    private void InsertPublicSongCountToPlaceholderText()
    {
        int? count = null;
        // Example: a stored count of 120 gives "Search from 120 songs by artist, title or user
        // name"; with no entry, the generic text is used.
        if (publicSongCountsOnInstruments.TryGetValue(ProfileManager.CurrentInstrument,out count) ){
            inputFieldPlaceHolder.text = string.Format("Search from {0} songs by artist, title or user name", count);
        } else {
            inputFieldPlaceHolder.text = string.Format("Search for songs by artist, title or user name");
        }
    }
    private void UpdateSongCounts()
    {
        InsertPublicSongCountToPlaceholderText();
    }
}
