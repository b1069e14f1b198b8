/*
 * Pages through search results for collections that match a phrase, asking the collections API for
 * 20 entries at a time from a running skip offset. Reload restarts at offset zero unless a request
 * is still loading. Each response stores the server's next offset, where -1 marks the end and
 * blocks further ShowMore calls.
 */
using UnityEngine.UI;

public class CollectionGroupListView : PagedListView<CollectionGridItem, CollectionEntry>
{
    const int SearchPageSize = 20;

    [UnityEngine.SerializeField] Text title;

    int nextSkip;
    string searchPhrase;

    public bool IsLoading
    {
        get { return LoadingIndicator.gameObject.activeSelf; }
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
        if (IsLoading)
        {
            return;
        }

        nextSkip = 0;

        base.Reload();
    }

    public override void ShowMore()
    {
        if (nextSkip < 0)
        {
            return;
        }

        base.ShowMore();
        CollectionsApi.SearchCollections(SearchPhrase, nextSkip, SearchPageSize, ShowMoreFinished);
    }

    protected override void ShowNoResults()
    {
    }

    protected override void HideNoResults()
    {
    }

    void ShowMoreFinished(CollectionsApi.CollectionSearchResults result)
    {
        if (result == null)
        {
            ShowItems(null, 0);
            return;
        }

        nextSkip = result.NextSkip;
        // The count passed on is the number still remaining: with TotalCount 45 and NextSkip 20 it
        // is 25, and at the end it is 0.
        ShowItems(result.Items, result.NextSkip != -1 ? result.TotalCount - result.NextSkip : 0);
    }

    void UpdateTitle()
    {
        title.text = "Collections with '" + searchPhrase + "'";
    }
}
