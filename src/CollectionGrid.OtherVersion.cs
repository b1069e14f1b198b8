/*
 * Builds and manages a grid of collection tiles for one collection group. Populate clears the old
 * tiles and adds one tile per collection; each tile reads back the grid's group and selection flag
 * as it initializes. In selection mode Populate also appends an "Add new collection" link tile.
 * Setup only sets the title and empty state, without adding tiles. In selection mode, tile clicks
 * call SelectCollection, which toggles a single selected collection, redraws every tile's
 * checkmark and reports the choice to the selection page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectionGrid : MonoBehaviour
{
    [SerializeField] Text title;
    [SerializeField] GameObject titleGroup;
    [SerializeField] Transform content;
    [SerializeField] GameObject noResultsGroup;
    [SerializeField] CollectionGridItem collectionItemPrefab;
    [SerializeField] CollectionGridItem linkItemPrefab;

    CollectionData selectedCollection;

    public CollectionGroup CollectionGroup { get; private set; }
    public bool IsSelectionGrid { get; private set; }

    public void Setup(CollectionGroup collectionGroup, bool showTitle = true, bool noResults = false)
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
            noResultsGroup.SetActive(noResults);
        }
    }

    public void Populate(CollectionGroup collectionGroup, bool showTitle = true, bool selectionGrid = false)
    {
        CollectionGroup = collectionGroup;
        // Set before any tile is added, because each tile's Initialize reads IsSelectionGrid to
        // choose its title display and click behaviour.
        IsSelectionGrid = selectionGrid;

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
            // The empty message shows only for a normal grid with no collections; a selection grid
            // still gets the link tile even when it has no collections.
            noResultsGroup.SetActive(!selectionGrid && collectionGroup.Collections.Count == 0);
        }

        for (var i = 0; i < collectionGroup.Collections.Count; i++)
        {
            AddCollectionItem(collectionGroup.Collections[i]);
        }

        if (selectionGrid)
        {
            AddLinkItem(SelectNewCollection, "Add new collection");
        }
    }

    public void Clear()
    {
        var rows = content.GetComponentsInChildren<CollectionGridItem>();

        for (var i = 0; i < rows.Length; i++)
        {
            Destroy(rows[i].gameObject);
        }
    }

    public void ShowCreateContentPage()
    {
        SimpleMenuPage<CreateContentMenuPage>.Show();
    }

    public void Indent()
    {
        var layout = content.GetComponent<GridLayoutGroup>();
        var padding = layout.padding;
        padding.left = 45;
        layout.padding = padding;
    }

    public void AddLink(string label, Action action)
    {
        var item = AddLinkItem(action);
        item.Label = label;
    }

    /// <summary>
    /// Toggle rule: choosing the selected collection again clears it, and any other collection
    /// replaces it, so at most one tile shows its checkmark.
    /// </summary>
    public void SelectCollection(CollectionData collection)
    {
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

        var rows = content.GetComponentsInChildren<CollectionGridItem>();

        for (var i = 0; i < rows.Length; i++)
        {
            rows[i].SetItemSelected(selectedCollection != null && rows[i].CollectionId == selectedCollection.Id);
        }

        SelectCollectionPage.UpdateSelection(selectedCollection);
    }

    void SelectNewCollection()
    {
        // Clears the page's selection before confirming, so the confirmation runs with no existing
        // collection chosen.
        SelectCollectionPage.UpdateSelection(null);
        MenuPage<SelectCollectionPage>.Instance.OnConfirmClick();
    }

    CollectionGridItem AddCollectionItem(CollectionEntry item)
    {
        var gridItem = PrefabInstantiation.InstantiateAndPrepare<CollectionGridItem>(content, collectionItemPrefab, false, null);
        gridItem.ParentGrid = this;
        gridItem.Initialize(item);
        return gridItem;
    }

    CollectionGridItem AddLinkItem(Action action, string label = null)
    {
        var gridItem = PrefabInstantiation.InstantiateAndPrepare<CollectionGridItem>(content, linkItemPrefab, false, null);
        gridItem.ParentGrid = this;
        gridItem.InitializeLink(action);
        gridItem.Label = label ?? string.Empty;
        return gridItem;
    }

    void HideTitle()
    {
        // Nothing here reactivates titleGroup, so a grid stays untitled on later calls with
        // showTitle true.
        titleGroup.gameObject.SetActive(false);
    }
}
