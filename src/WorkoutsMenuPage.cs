/*
 * A top menu page that lists workout collections. Open creates the CollectionsList under
 * ScrollContent once and reuses it later, shows the loading indicator, and loads the Workouts
 * pages. When loading ends, the indicator is hidden and the no-content view appears only on
 * failure. ReloadSongPages refreshes the collection page's list only when that page is visible and
 * its list view exists.
 */
using UnityEngine;

public class WorkoutsMenuPage : TopMenuPage<WorkoutsMenuPage>
{
    public CollectionsList CollectionsListPrefab;
    public RectTransform ScrollContent;
    public GameObject NoContentView;
    public GameObject LoadingIndicator;

    CollectionsList collectionsListInstance;

    protected override void Open()
    {
        base.Open();
        // The list is created on the first open only; later opens reload the same instance.
        if (collectionsListInstance == null)
        {
            collectionsListInstance = InstantiateExtensions.InstantiateAndPrepare(ScrollContent, CollectionsListPrefab);
        }

        LoadingIndicator.SetActive(true);
        NoContentView.SetActive(false);

        collectionsListInstance.gameObject.SetActive(true);
        collectionsListInstance.Load(SongPageType.Workouts, success =>
        {
            LoadingIndicator.SetActive(false);
            // The no-content view appears only when loading failed.
            NoContentView.SetActive(!success);
        });
    }

    public void ReloadSongPages()
    {
        if (CollectionMenuPage.Visible.Value && CollectionMenuPage.Instance != null && CollectionMenuPage.Instance.CollectionListView != null)
        {
            CollectionMenuPage.Instance.CollectionListView.Reload();
        }
    }
}
