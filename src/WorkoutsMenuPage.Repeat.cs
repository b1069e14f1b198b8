/*
 * Lists workout collections. The list is created once under ScrollContent and reloaded on every
 * Open, with the loading indicator shown until Load reports back; a failed load shows
 * NoContentView. ReloadSongPages reloads the collection page's list only when that page is visible
 * and its list exists.
 */
using Analysis;
using UnityEngine;

public class WorkoutsMenuPage : TopMenuPage<WorkoutsMenuPage>
{
    public CollectionsList CollectionsListPrefab;
    public RectTransform ScrollContent;
    public GameObject NoContentView;
    public GameObject LoadingIndicator;

    private CollectionsList collectionsListInstance = null;

    protected override void Open()
    {
        base.Open();

        // Instantiate list if not already done
        if (collectionsListInstance == null)
        {
            // The list is created only once, and later opens reuse it.
            collectionsListInstance = InstantiateExtensions.InstantiateAndPrepare(ScrollContent, CollectionsListPrefab);
        }

        // Get collections list
        LoadingIndicator.SetActive(true);
        NoContentView.SetActive(false);
        collectionsListInstance.gameObject.SetActive(true);
        collectionsListInstance.Load(CollectionSource.Workouts, (bool success) =>
        {
            LoadingIndicator.SetActive(false);
            // NoContentView is shown only when the load failed.
            NoContentView.SetActive(!success);
        });
    }

    public void ReloadSongPages()
    {
        // Nothing is reloaded unless the page is visible, its instance exists and its list view
        // exists.
        if (MenuPage<CollectionMenuPage>.Visible.Value)
            if (MenuPage<CollectionMenuPage>.Instance != null)
                if (MenuPage<CollectionMenuPage>.Instance.CollectionListView != null)
                    MenuPage<CollectionMenuPage>.Instance.CollectionListView.Reload();
    }
}
