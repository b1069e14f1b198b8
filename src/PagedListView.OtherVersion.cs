/*
 * Loads and shows a list page by page on top of the pooled row list. ShowMore puts the UI into a
 * loading state and is virtual so a subclass can start a fetch, whose results come back through
 * ShowItems; after a short delay the rows are added and a trailing show-more row is set to the
 * remaining count, or a failure view appears when the list is null. Loading and failure use
 * full-list faders while no rows exist and rows appended after the last item otherwise. Reload
 * hides the content, clears it and calls ShowMore, and Update calls ShowMore by itself when the
 * user scrolls near the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analyzer.Presentation.Extensions;
using UI;
using UI.Animation;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// ReSharper disable once CheckNamespace
public abstract class PagedListView<TView, TModel> : PooledListView<TView, TModel> where TView : PagedListRow<TModel> {
    /// <summary>
    /// Minimum real-time seconds between one page being shown and the next automatic load triggered
    /// in Update.
    /// </summary>
    private const float AutoLoadWaitTime = 0.3f;
    public int PageSize = 10;
    public ContentAnimator ContentAnimator;
    public Fader LoadingFailed;
    public Fader LoadingIndicator;
    public ShowMoreRow ShowMoreRowPrefab;
    public Button ShowMoreFailedRowPrefab;
    public GameObject LoadingRowPrefab;

    private ShowMoreRow showMoreInstance;
    private Button showMoreFailedInstance;
    private GameObject loadingInstance;
    /// <summary>
    /// Extra loaders registered by subclasses; while any of them still reports IsLoading, hiding
    /// the loading indicator is skipped.
    /// </summary>
    private List<ILoadable> additionalLoadables;
    /// <summary>
    /// Real time at which the last page was shown; Update waits AutoLoadWaitTime past it before
    /// loading again.
    /// </summary>
    private float lastAutoloadTime;

    /// <summary>
    /// Passing 0 hides the show-more row, so it cannot be clicked again while this page is loading.
    /// </summary>
    public virtual void ShowMore() {
        ToggleShowMore(0);
        ToggleLoading(true);
        ToggleLoadingFailed(false);
        ToggleNoResults(false);
    }

    protected void ShowItems(List<TModel> models, bool hasMore) {
        // Unity's overloaded equality makes this true once the component is destroyed, so results
        // arriving after teardown are dropped.
        if (this == null) return;
        this.ShowItems(models, hasMore ? 1 : 0);
    }

    /// <summary>
    /// The count becomes the show-more row label; zero or less hides that row.
    /// </summary>
    protected void ShowItems(List<TModel> models, int remainingItemCount) {
        if (this == null) return;
        this.Delayed(0.05f, () => { DoShowItems(models, remainingItemCount); });
    }

    protected void AddLoadable(ILoadable additionalLoadable) {
        if (additionalLoadables == null) additionalLoadables = new List<ILoadable>();
        if (!additionalLoadables.Contains(additionalLoadable)) additionalLoadables.Add(additionalLoadable);
        // Overwrites any earlier callback on the loadable, so its completion tries to hide the
        // loading indicator.
        additionalLoadable.OnLoadedCallback = OnElementLoaded;
    }

    private void OnElementLoaded(ILoadable loadable) { ToggleLoading(false); }

    /// <summary>
    /// Loading is hidden first so the failure view can take its place. A null list means the load
    /// failed, while an empty list is a success with no rows.
    /// </summary>
    private void DoShowItems(List<TModel> models, int remainingItemCount) {
        ToggleLoading(false);
        ContentAnimator.Show();

        if (models == null) {
            ToggleLoadingFailed(true);
            return;
        }

        AddItems(models, false);
        ToggleShowMore(remainingItemCount);

        // Restarts the auto-load wait, so Update does not request the next page in the same moment
        // this one appears.
        lastAutoloadTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// With no rows yet the full-list indicator is used; otherwise one loading row is created once,
    /// reused and moved to the end so it sits below the last item.
    /// </summary>
    private void ToggleLoading(bool state) {
        if (state) {
            if (Items.Count == 0)
                LoadingIndicator.Show();
            else {
                if (loadingInstance == null) loadingInstance = ScrollRect.content.Add(LoadingRowPrefab, false);
                loadingInstance.SetActive(true);
                loadingInstance.transform.SetAsLastSibling();
            }
        }
        else {
            //if there are additional loadables we do not want to hide the loading indicator until every one of them is loaded
            if (additionalLoadables != null && additionalLoadables.Any(loadable => loadable.IsLoading)) return;
            LoadingIndicator.Hide();
            if (loadingInstance != null) loadingInstance.SetActive(false);
        }
    }

    /// <summary>
    /// Creates the show-more row on first use and wires its click to ShowMore, then keeps it last
    /// and updates its count.
    /// </summary>
    private void ToggleShowMore(int remainingItemCount) {
        if (remainingItemCount > 0) {
            if (showMoreInstance == null) {
                showMoreInstance = ScrollRect.content.InstantiateAndPrepare(ShowMoreRowPrefab);
                showMoreInstance.GetComponent<Button>().onClick.AddListener(() => { ShowMore(); });
            }
            showMoreInstance.gameObject.SetActive(true);
            showMoreInstance.transform.SetAsLastSibling();
            showMoreInstance.NoOfRemainingRows = remainingItemCount;
        }
        else if (showMoreInstance != null) showMoreInstance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same split as ToggleLoading: the full-list fader when no rows exist, else a retry row at the
    /// end whose click calls ShowMore again.
    /// </summary>
    private void ToggleLoadingFailed(bool state) {
        if (state) {
            if (Items.Count == 0) LoadingFailed.Show();
            else {
                if (showMoreFailedInstance == null) {
                    showMoreFailedInstance = ScrollRect.content.InstantiateAndPrepare(ShowMoreFailedRowPrefab);
                    showMoreFailedInstance.onClick.AddListener(() => { ShowMore(); });
                }
                showMoreFailedInstance.gameObject.SetActive(true);
                showMoreFailedInstance.transform.SetAsLastSibling();
            }
        }
        else {
            LoadingFailed.Hide();
            if (showMoreFailedInstance != null) showMoreFailedInstance.gameObject.SetActive(false);
        }
    }

    protected override void Clear() {
        base.Clear();

        //clear pool, since page size can change between data roots
        while (ItemPool.ItemCount > PageSize * 2) Destroy(ItemPool.RemoveOne().gameObject);
    }

    /// <summary>
    /// Coroutines cannot run on an inactive object, so in that case the content is cleared at once;
    /// when active, StopAllCoroutines drops an earlier reload still waiting on the hide animation.
    /// </summary>
    public virtual void Reload() {
        if (gameObject.activeSelf) {
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else {
            //collapse content if we are not visible
            ContentAnimator.Hide();
            ReloadContent();
        }
    }

    /// <summary>
    /// Waits frame by frame until the content is fully hidden, so rows are not swapped while
    /// visible.
    /// </summary>
    private IEnumerator ReloadCoroutine() {
        ContentAnimator.Hide();
        while (ContentAnimator.AnimationState != ContentAnimator.States.Hidden) yield return null;
        ReloadContent();
    }

    /// <summary>
    /// Clear runs first so Items is empty and ShowMore uses the full-list loading indicator.
    /// </summary>
    private void ReloadContent() {
        Clear();
        ShowMore();
    }

    /// <summary>
    /// Auto-loading only happens while a show-more row is visible, i.e. the last page reported more
    /// items.
    /// </summary>
    protected virtual void Update() {
        if (showMoreInstance == null || !showMoreInstance.gameObject.activeSelf) return;

        //do not allow loading when scrolled to top, since the loading row and indicator shows at the top.
        if (ScrollRect.verticalNormalizedPosition < 0.01f) return;

        if (lastAutoloadTime + AutoLoadWaitTime > Time.realtimeSinceStartup) return;

        // Position 1 is the top and 0 the bottom; e.g. PageSize 10 with 40 rows gives a threshold
        // of 0.125, so loading starts within the last eighth.
        if (ScrollRect.verticalNormalizedPosition < ((PageSize * 0.5f) / Items.Count)) { //if the percentage of the page scrolled is small enough (smaller than half a page vs number of loaded items), also call show more
            ShowMore();
        }
    }
}
