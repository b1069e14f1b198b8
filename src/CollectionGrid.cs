/*
 * Lays out one collection group as a grid of item prefabs under content. Setup only sets the title
 * and clears the grid, while Populate also adds one item per collection and, for a selection grid,
 * a trailing link that confirms with no collection chosen. SelectCollection keeps at most one
 * selected collection, highlights the matching item and passes the choice to SelectCollectionPage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectionGrid : MonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private GameObject titleGroup;
    [SerializeField] private Transform content;
    [SerializeField] private GameObject noResultsGroup;

    [SerializeField] private CollectionGridItem collectionItemPrefab;
    [SerializeField] private CollectionGridItem newCollectionItemPrefab;
    [SerializeField] private CollectionGridItem linkItemPrefab;

    private CollectionDetails selectedCollection;

    public CollectionGroup CollectionGroup { get; private set; }
    public bool IsSelectionGrid { get; private set; }

    public void Setup(CollectionGroup collectionGroup, bool showTitle = true, bool showNoContentMessage = false)
    {
        CollectionGroup = collectionGroup;

        if (showTitle)
        {
            title.text = collectionGroup.Title;
        }
        else
        {
            HideTitle();
        }

        Clear();

        if (noResultsGroup != null)
        {
            // Setup leaves the grid empty and shows the no-content message only when asked.
            noResultsGroup.SetActive(showNoContentMessage);
        }
    }

    public void Populate(CollectionGroup collectionGroup, bool showTitle = true, bool isSelectionGrid = false)
    {
        CollectionGroup = collectionGroup;
        IsSelectionGrid = isSelectionGrid;

        if (showTitle)
        {
            title.text = collectionGroup.Title;
        }
        else
        {
            HideTitle();
        }

        Clear();

        // Show the No Content message if group is empty
        if (noResultsGroup != null)
        {
            // A selection grid never shows the message, even when it has no collections, since it
            // still gets its link item below.
            noResultsGroup.SetActive(!isSelectionGrid && collectionGroup.Collections.Count == 0);
        }

        for (int i = 0; i < collectionGroup.Collections.Count; i++)
        {
            AddCollectionItem(collectionGroup.Collections[i]);
        }

        if (isSelectionGrid)
        {
            AddLinkItem(SelectNewCollection);
        }
    }

    public void Clear()
    {
        // Destroy takes effect at the end of the frame, so the old items stay in the hierarchy
        // until then.
        var items = content.GetComponentsInChildren<CollectionGridItem>();
        for (int i = 0; i < items.Length; i++)
        {
            Destroy(items[i].gameObject);
        }
    }

    public void ShowCreateContentPage()
    {
        CreateContentMenuPage.Show();
    }

    public void Indent()
    {
        var grid = content.GetComponent<GridLayoutGroup>();
        RectOffset padding = grid.padding;
        padding.left = 30;
        grid.padding = padding;
    }

    public void AddLink(string title, Action onClick)
    {
        var item = AddLinkItem(onClick);
        item.Label = title;
    }

    public void SelectCollection(CollectionDetails collection)
    {
        // Tapping the selected collection again clears the selection, and tapping any other one
        // selects it: taps on A, A, B give A, none, B.
        if (selectedCollection == null)
        {
            selectedCollection = collection;
        }
        else if (selectedCollection.Id == collection.Id)
        {
            selectedCollection = null;
        }
        else
        {
            selectedCollection = collection;
        }

        var items = content.GetComponentsInChildren<CollectionGridItem>();
        for (int i = 0; i < items.Length; i++)
        {
            // An item is highlighted only when its id matches the selection, so a cleared
            // selection unhighlights all of them.
            items[i].SetItemSelected(selectedCollection != null && items[i].CollectionId == selectedCollection.Id);
        }

        // The page is told even when the selection is cleared, and then receives null.
        SelectCollectionPage.UpdateSelection(selectedCollection);
    }

    private void SelectNewCollection()
    {
        // Clears the page's selection and confirms at once, so the link acts as an immediate
        // confirm with no collection chosen.
        SelectCollectionPage.UpdateSelection(null);
        SelectCollectionPage.Instance.OnConfirmClick();
    }

    private CollectionGridItem AddCollectionItem(CollectionEntry collection)
    {
        var item = content.InstantiateAndPrepare(collectionItemPrefab);
        item.ParentGrid = this;
        item.Initialize(collection);

        return item;
    }

    private CollectionGridItem AddLinkItem(Action onClick)
    {
        var item = content.InstantiateAndPrepare(linkItemPrefab);
        item.ParentGrid = this;
        item.InitializeLink(onClick);

        return item;
    }

    private void HideTitle()
    {
        // Hides the whole title group, not just the text.
        titleGroup.gameObject.SetActive(false);
    }
}
