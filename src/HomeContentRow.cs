/*
 * Renders one home row and, for special rows, keeps it in step with a dynamic provider. Populate
 * clears old children and builds one item per entry, and for the Favorites row it creates a
 * FavoriteSongsProvider whose add and remove events are queued in actionQueue. The queue runs only
 * when the home page gains focus, so favorites changed elsewhere show up on the next visit. The
 * row hides itself when empty and shows again when an item arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using EventArgs = UniRx.CollectionAddEvent<Song>;
using RemoveArgs = UniRx.CollectionRemoveEvent<Song>;

#pragma warning disable 0649
public class HomeContentRow : MonoBehaviour
{
    public enum RowIdentifierType
    {
        RegularRow,

        // Special Rows
        Favorites
    }

    public delegate void ItemSelectedHandler(NewHomeMenuPage.ContentIdentifier id, NewHomeMenuPage.ContentType type, int column);

    [SerializeField] private HomeContentItem itemPrefab;

    [SerializeField] private Transform itemsRoot;

    [SerializeField] private Text title;

    // row data
    private int index;

    private Action<NewHomeMenuPage.SelectionData> selectionHandler;
    private List<HomeContentItem> items;
    private HomeContentProvider dynamicContentProvider;

    /// <summary>
    /// Deferred row edits, run in arrival order and cleared by ProcessActionQueue.
    /// </summary>
    private readonly List<Action> actionQueue = new List<Action>();

    public void Populate(HomeContentRowData data, Action<NewHomeMenuPage.SelectionData> onSelectionHandler)
    {
        title.text = data.Title;
        index = data.Index;
        selectionHandler = onSelectionHandler;

        foreach (Transform child in itemsRoot)
        {
            GameObject.Destroy(child.gameObject);
        }

        items = new List<HomeContentItem>();

        foreach (var item in data.Items)
        {
            AddItem(item);
        }

        if (data.RowIdentifier != RowIdentifierType.RegularRow)
        {
            InitializeDynamicContent(data.Items, data.RowIdentifier);
        }
    }

    private void AddItem(HomeContentRowItem itemData, int? index = null)
    {
        var item = itemsRoot.InstantiateAndPrepare(itemPrefab);
        item.Populate(itemData, OnItemSelected);
        // With an index the item goes into both the list and the sibling order at that spot, so
        // list position and on-screen order match; without one it is appended.
        if (index != null)
        {
            this.items.Insert(index.Value, item);
            item.transform.SetSiblingIndex(index.Value);
        }
        else
        {
            this.items.Add(item);
        }

        // Shows the row again when its first item arrives after it was hidden for being empty.
        if (items.Count >= 1 && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Add song to home row.
    /// </summary>
    /// <param name="detailsData"></param>
    /// <param name="index">Index to be inserted to. 0 to add to the beginning of the list.</param>
    private void AddSong(Song detailsData, int? index = null)
    {
        var data = new HomeContentRowItem();
        data.Type = HomeContentRowItem.ContentType.Song;
        data.Id = detailsData.SongId;
        data.SongDetails = detailsData;

        AddItem(data, index);
    }

    private void RemoveItem(HomeContentItem item)
    {
        items.Remove(item);
        GameObject.Destroy(item.gameObject);

        if (items.Count < 1 && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    private void InitializeDynamicContent(IEnumerable<HomeContentRowItem> items, RowIdentifierType type)
    {
        // A lazy query over the row's song items; the provider's collection is seeded from it.
        var favoriteSongs = items.Where(i => i.Type == HomeContentRowItem.ContentType.Song).Select(i => i.SongDetails);

        if (type == RowIdentifierType.Favorites)
        {
            dynamicContentProvider = new FavoriteSongsProvider(favoriteSongs);
        }
        else
        {
            // Only Favorites has a provider, so any other special identifier throws here.
            throw new NotImplementedException("No Content Provider row for " + type);
        }

        // AddTo ties these subscriptions to this GameObject, and they only enqueue work for
        // ProcessActionQueue.
        dynamicContentProvider.Songs.ObserveAdd().Subscribe(e => actionQueue.Add(() => HandleAddEvent(e))).AddTo(this);
        dynamicContentProvider.Songs.ObserveRemove().Subscribe(e => actionQueue.Add(() => HandleRemoveEvent(e))).AddTo(this);

        MenuPage<NewHomeMenuPage>.IsFocused.Where(isFocused => isFocused).Subscribe(_ => ProcessActionQueue()).AddTo(this);

        // A special row can start empty, so it is hidden until the provider adds a song.
        if (this.items.Any() == false)
        {
            gameObject.SetActive( false );
        }
    }

    private void HandleAddEvent(EventArgs e)
    {
        // Songs already shown are skipped, and new favorites go to the front at index 0.
        var item = items.FirstOrDefault(i => i.CollectionItem.Id == e.Value.SongId);
        if (item == null)
        {
            AddSong(e.Value, 0);
        }
    }

    private void HandleRemoveEvent(RemoveArgs e)
    {
        var item = items.FirstOrDefault(i => i.CollectionItem.Id == e.Value.SongId);
        if (item != null)
        {
            RemoveItem(item);
        }
    }

    private void ProcessActionQueue()
    {
        // Actions run in order, so adding and then removing the same song leaves it absent.
        foreach (var action in actionQueue)
        {
            action.Invoke();
        }
        actionQueue.Clear();
    }

    private void OnItemSelected(NewHomeMenuPage.ContentIdentifier id, NewHomeMenuPage.ContentType type, int column)
    {
        // Adds this row's Index and title to the item's id, type and column.
        selectionHandler.Invoke(new NewHomeMenuPage.SelectionData(id, type, column, index, title.text));
    }

    private void OnDestroy()
    {
        // Disposing unsubscribes the provider from the static event, so a destroyed row no longer
        // receives it.
        Disposable.SafeDispose(ref dynamicContentProvider);
    }
}
