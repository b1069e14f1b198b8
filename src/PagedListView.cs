using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// Instance of ListView with paginated scrolling
public abstract class PagedListView<TView, TModel> : MonoBehaviour where TView : PagedListRow<TModel>
{
    /// Amount of seconds to wait after loading rows before an autoload can happn. This is to prevent a rapid succession of loads if a user is dragging/scrolling through a long list.
    private const float AutoLoadWaitTime = 0.3f;
    /// Object that animates the list
    public ContentAnimator ContentAnimator;
    /// ScrollRect of the view. Used to see when user has refreshed or scrolled to the bottom of the list.
    public ScrollRect ScrollRect;
    /// Loading failed indicator shown to user
    public Fader LoadingFailed;
    /// Loading indicator shown to user
    public Fader LoadingIndicator;
    /// Row prefab that will be instantiated and reused
    public TView RowPrefab;
    /// "Show more" row prefab that will be instantiated and reused
    public ShowMoreRow ShowMoreRowPrefab;
    /// "Show more failed" row prefab that will be instantiated and reused
    public Button ShowMoreFailedRowPrefab;
    /// Loading indicator row prefab that will be instantiated and reused
    public GameObject LoadingRowPrefab;
    /// Row pool
    private Pool<TView> itemPool;
    /// "Show more" row instance that is used to display no. of remaining rows
    private ShowMoreRow showMoreInstance;
    /// "Show more failed" row instance that will be instantiated as needed
    private Button showMoreFailedInstance;
    /// Loading indicator row instance that will be instantiated as needed
    private GameObject loadingInstance;
    /// Realtime when list was last loaded.
    private float lastAutoloadTime;
    /// List of rows currently shown
    protected List<TView> Items { get; private set; }

    /// <summary>Called with each row and its item right after the row was initialized with it.</summary>
    public System.Action<TView, TModel> OnRowInitialized;

    /// Page size the view should use. Default size is 10. View does not support variable page sizes at the moment.
    public int PageSize = 10;

    /// <summary>
    /// Items and the pool are created here, so subclasses overriding Awake must call this base
    /// first.
    /// </summary>
    protected virtual void Awake()
    {
        Items = new List<TView>();
        itemPool = new Pool<TView>(CreateRow);
    }

    private TView CreateRow()
    {
        return ScrollRect.content.InstantiateAndPrepare(RowPrefab);
    }

    /// Hide the "show more" row and show the loading indicator
    public virtual void ShowMore()
    {
        ToggleShowMore(0);
        ToggleLoading(true);
        ToggleLoadingFailed(false);
        ToggleNoResults(false);
    }

    /// Display a collection (or null if loading failed) of items
    protected void ShowItems(IEnumerable<TModel> items, bool showMore)
    {
        // Unity reports a destroyed component as equal to null, so a page that arrives after the
        // view is gone is dropped.
        if (this == null) { return; }
        // The flag becomes a remaining count of 1 or 0, which shows or hides the "show more" row.
        ShowItems(items, showMore ? 1 : 0);
    }

    /// Display a collection (or null if loading failed) of items
    protected void ShowItems(IEnumerable<TModel> items, int remainingItemCount)
    {
        if (this == null) { return; }
        // Display is deferred by 0.05 seconds; the destroyed check runs now, not when the delayed
        // call fires.
        this.DelayedCall(0.05f, () => DoShowItems(items, remainingItemCount));
    }

    public void AppendItemsToBeginning(List<TModel> items)
    {
        AppendItems(items, true);
    }

    public void AppendItemsToEnd(List<TModel> items)
    {
        AppendItems(items, false);
    }

    private void AppendItems(List<TModel> items, bool toBeginning)
    {
        if (this == null) { return; }
        if (items.Count > 0)
        {
            ToggleNoResults(false);
            AddItems(items, toBeginning);
        }
    }

    private void DoShowItems(IEnumerable<TModel> items, int remainingItemCount)
    {
        ToggleLoading(false);
        ContentAnimator.Show();

        // Null means the load failed; the autoload timestamp is left unchanged in that case.
        if (items == null)
        {
            ToggleLoadingFailed(true);
            return;
        }

        // An empty page keeps the rows already shown and shows "no results" only when no row was
        // ever added.
        if (items.ToList().Count == 0)
        {
            if (Items.Count == 0)
            {
                ToggleNoResults(true);
            }
            ToggleShowMore(remainingItemCount);
        }
        else
        {
            AddItems(items);
            ToggleShowMore(remainingItemCount);
        }

        // Update waits AutoLoadWaitTime after this before it may request another page.
        lastAutoloadTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// When prepending, each row moves to the front in turn, so a batch [a, b, c] ends up as c, b,
    /// a at the top.
    /// </summary>
    private void AddItems(IEnumerable<TModel> items, bool toBeginning = false)
    {
        foreach (TModel item in items)
        {
            TView view = GetItem(item);
            // A GetItem override may return null to skip a model.
            if (view == null)
            {
                continue;
            }
            // Pooled rows were deactivated by Clear.
            view.gameObject.SetActive(true);
            view.Initialize(item);
            if (OnRowInitialized != null)
            {
                OnRowInitialized(view, item);
            }

            if (toBeginning)
            {
                view.transform.SetAsFirstSibling();
                Items.Insert(0, view);
            }
            else
            {
                view.transform.SetAsLastSibling();
                Items.Add(view);
            }
        }
    }

    /// Get an unused item or use pool to create one
    protected virtual TView GetItem(TModel model)
    {
        return itemPool.Get();
    }

    /// Show loading indicator if loading
    private void ToggleLoading(bool show)
    {
        if (show)
        {
            // With no rows the full-view indicator is used; otherwise a loading row is placed
            // below the rows.
            if (Items.Count == 0)
            {
                LoadingIndicator.Show();
            }
            else
            {
                if (loadingInstance == null)
                {
                    loadingInstance = ScrollRect.content.InstantiateAndPrepare(LoadingRowPrefab);
                }
                loadingInstance.SetActive(true);
                loadingInstance.transform.SetAsLastSibling();
            }
        }
        else
        {
            LoadingIndicator.Hide();
            if (loadingInstance != null)
            {
                loadingInstance.SetActive(false);
            }
        }
    }

    /// Create instance if necessary and update remaining rows
    private void ToggleShowMore(int remainingItemCount)
    {
        if (remainingItemCount > 0)
        {
            if (showMoreInstance == null)
            {
                showMoreInstance = ScrollRect.content.InstantiateAndPrepare(ShowMoreRowPrefab);
                // The listener is added only when the row is created, so repeated toggles never
                // stack handlers.
                showMoreInstance.GetComponent<Button>().onClick.AddListener(() => ShowMore());
            }

            showMoreInstance.gameObject.SetActive(true);
            showMoreInstance.transform.SetAsLastSibling();
            showMoreInstance.NoOfRemainingRows = remainingItemCount;
        }
        else
        {
            if (showMoreInstance != null)
            {
                showMoreInstance.gameObject.SetActive(false);
            }
        }
    }

    /// Show loading failed view or "show more failed" if we already have a list
    private void ToggleLoadingFailed(bool show)
    {
        if (show)
        {
            // Same split as loading: a full-view failure with no rows, otherwise a retry row at
            // the bottom.
            if (Items.Count == 0)
            {
                LoadingFailed.Show();
            }
            else
            {
                if (showMoreFailedInstance == null)
                {
                    showMoreFailedInstance = ScrollRect.content.InstantiateAndPrepare(ShowMoreFailedRowPrefab);
                    showMoreFailedInstance.onClick.AddListener(() => ShowMore());
                }
                showMoreFailedInstance.gameObject.SetActive(true);
                showMoreFailedInstance.transform.SetAsLastSibling();
            }
        }
        else
        {
            LoadingFailed.Hide();
            if (showMoreFailedInstance != null)
            {
                showMoreFailedInstance.gameObject.SetActive(false);
            }
        }
    }

    /// Show "No results" view
    private void ToggleNoResults(bool show)
    {
        if (show)
        {
            ShowNoResults();
        }
        else
        {
            HideNoResults();
        }
    }

    /// Override to display a No Results view
    protected abstract void ShowNoResults();

    /// Override to hide a No Results view
    protected abstract void HideNoResults();

    /// Clean up all row instances
    protected void Clear()
    {
        foreach (TView view in Items)
        {
            view.gameObject.SetActive(false);
            itemPool.Return(view);
        }

        Items.Clear();

        // Trims the pool until its ItemCount is at most twice PageSize; with PageSize 10 and 35
        // pooled rows, 15 are destroyed.
        while (itemPool.ItemCount > PageSize * 2)
        {
            Destroy(itemPool.RemoveOne().gameObject);
        }

        // 1 is the top of a vertical ScrollRect.
        ScrollRect.verticalNormalizedPosition = 1f;
    }

    /// Clean up and reload
    public virtual void Reload()
    {
        // Depending on if this view is currently displayed we need to either wait for pendling UI transitions or react immediately
        if (gameObject.activeInHierarchy)
        {
            // Cancels a reload still waiting on the hide animation so only the latest one runs.
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine());
        }
        else
        {
            // An inactive object cannot start coroutines, so the hide animation is not waited for.
            ContentAnimator.Hide();
            ReloadContent();
        }
    }

    private IEnumerator ReloadCoroutine()
    {
        ContentAnimator.Hide();
        while (ContentAnimator.AnimationState != FadeState.Out)
        {
            yield return null;
        }
        ReloadContent();
    }

    private void ReloadContent()
    {
        // Clearing first makes Items empty, so ShowMore uses the full-view loading indicator
        // instead of a loading row.
        Clear();
        ShowMore();
    }

    protected virtual void Update()
    {
        // Autoload runs only while the "show more" row is visible; ShowMore hides it, which stops
        // further autoloads until ToggleShowMore shows it again.
        if (showMoreInstance == null || !showMoreInstance.gameObject.activeSelf) { return; }

        // If list is scrolled to the very bottom, don't go to the next page
        if (ScrollRect.verticalNormalizedPosition < 0.01f) { return; }

        // If list was just loaded, don't go to next page
        if (lastAutoloadTime + AutoLoadWaitTime > Time.realtimeSinceStartup) { return; }

        // If user has scrolled half way down the last list page, load nex page
        if (ScrollRect.verticalNormalizedPosition < ((PageSize * 0.5f) / Items.Count))
        {
            ShowMore();
        }
    }
}
