/*
 * Opens a singleton menu page that lists collection search results for a phrase. When the top
 * search page is on the menu stack, it first moves its panels' top edges down, then opens the page
 * and reloads the list view with the phrase.
 */
using UnityEngine;

public class CollectionSearchMenuPage : AnimatedMenuPage<CollectionSearchMenuPage>
{
    private const float FullScreenRectTop = -90f;

    [SerializeField]
    private CollectionGroupListView collectionGroupListView;

    public static void Show(string searchPhrase)
    {
        CreateInstance();
        Instance.ShowInstance(searchPhrase);
    }

    void ShowInstance(string searchPhrase)
    {
        if (SingletonBehaviour<MenuManager>.Instance.IsInStack(TopSearchMenuPage.Instance))
        {
            SetFullScreen();
        }

        Open();

        collectionGroupListView.gameObject.SetActive(true);
        collectionGroupListView.SearchPhrase = searchPhrase;
        collectionGroupListView.Reload();
    }

    void SetFullScreen()
    {
        RectTransform rect = Content.GetComponent<RectTransform>();
        // Only the top edge changes: an offsetMax.y of -90 puts each panel's top 90 units below
        // its top anchor, while x is kept.
        rect.offsetMax = new Vector2(rect.offsetMax.x, FullScreenRectTop);
        rect = Buttons.GetComponent<RectTransform>();
        rect.offsetMax = new Vector2(rect.offsetMax.x, FullScreenRectTop);
        rect = Background.GetComponent<RectTransform>();
        rect.offsetMax = new Vector2(rect.offsetMax.x, FullScreenRectTop);
    }
}
