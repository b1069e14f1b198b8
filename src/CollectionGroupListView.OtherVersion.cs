/*
 * Pages through collection search results for a phrase. ShowMore asks SearchService for 20 items
 * starting at nextSkip, and the reply moves nextSkip forward and reports how many items remain.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionGroupListView : PagedListView<CollectionGridItem, Collection>
{
    private int nextSkip;

    private string searchPhrase;

    [SerializeField]
    private Text title;

    public bool IsLoading
    {
        get
        {
            return LoadingIndicator.gameObject.activeSelf;
        }
    }

    public string SearchPhrase
    {
        get
        {
            return searchPhrase;
        }
        set
        {
            searchPhrase = value;
            UpdateTitle();
        }
    }

    public override void Reload()
    {
        // A reload is ignored while the loading indicator is visible, so a request in flight is
        // not restarted.
        if (this.IsLoading)
        {
            return;
        }
        nextSkip = 0;
        base.Reload();
    }

    public override void ShowMore()
    {
        // A negative nextSkip means the service reported no further page, so no more requests are
        // made.
        if (nextSkip < 0)
        {
            return;
        }
        base.ShowMore();
        SearchService.InvokeCollectionSearch(SearchPhrase, nextSkip, 20, ShowMoreFinished);
    }

    protected override void ShowNoResults()
    {
    }

    protected override void HideNoResults()
    {
    }

    private void ShowMoreFinished(SearchService.SearchCollectionsResult result)
    {
        if (result == null)
        {
            ShowItems(null, 0);
            return;
        }
        nextSkip = result.NextSkip;
        // Remaining items are TotalCount minus NextSkip, e.g. 45 total with NextSkip 40 leaves 5;
        // a NextSkip of -1 reports 0.
        ShowItems(result.Items, (result.NextSkip != -1) ? (result.TotalCount - result.NextSkip) : 0);
    }

    private void UpdateTitle()
    {
        title.text = "Collections with '" + searchPhrase + "'";
    }
}
