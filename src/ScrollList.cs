/*
 * Keeps a name-keyed set of ScrollListItem clones made from a hidden prototype, or gathered from
 * existing children. Clicking an item selects it by name and then runs its action. The item's
 * Selected setter reports back through UpdateSelection, which sets SelectedItem. Selecting centres
 * the item with a coroutine that lerps the content's x; if the list is inactive, the centring
 * waits for OnEnable. Drag and scroll events are passed on to an optional parent ScrollRect. When
 * AllowElementSnapping is set, ending a drag selects, triggers and centres the nearest item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScrollList : MonoBehaviour, IEventSystemHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    public ScrollRect scrollRect;
    public ScrollListItem listItemProto;

    [Tooltip("Makes it possible to drag two scroll rects at the same time")]
    public ScrollRect parentScrollRect;

    public string SelectedItem { get; private set; }
    public bool AllowElementSnapping { get; set; }

    /// <summary>
    /// Lerp progress from 0 to 1, advanced by smoothDeltaTime, so a centring takes about one
    /// second.
    /// </summary>
    private float transitionStatus;
    /// <summary>
    /// Held so StopScrolling can stop the centring that is running.
    /// </summary>
    private IEnumerator scrollRoutine;
    /// <summary>
    /// Item selected while inactive; centring needs laid-out rects, so it is applied on the next
    /// enable.
    /// </summary>
    private ScrollListItem selectOnEnable;
    private bool existingItemsInitialized = false;
    /// <summary>
    /// Keyed by item name; both adding paths reject a name already present.
    /// </summary>
    private Dictionary<string, ScrollListItem> listItems = new Dictionary<string, ScrollListItem>();

    private void Awake()
    {
        // make sure the item prototype is not visible
        if (listItemProto != null && listItemProto.gameObject.activeSelf)
        {
            listItemProto.gameObject.SetActive(false);
        }
    }

    // Center on an item that was selected while the list was inactive
    private void OnEnable()
    {
        if (selectOnEnable != null)
        {
            CenterOnSelected(selectOnEnable);
            // Cleared so later enables do not centre again.
            selectOnEnable = null;
        }
    }

    // Stop centering on selected item if the user is interacting with the list again
    public void OnDrag(PointerEventData data)
    {
        // Kills ScrollRect inertia and any centring coroutine so neither fights the user's drag.
        StopScrolling();
        if (parentScrollRect != null)
        {
            parentScrollRect.OnDrag(data);
        }
    }

    // Pass scrolling on to the parent scroll rect
    public void OnScroll(PointerEventData data)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnScroll(data);
        }
    }

    // This is to control the movement of multiple scroll rects at the same time if needed
    // No need to check the direction of the drag, unity handles that for us using the inspector
    public void OnBeginDrag(PointerEventData data)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnBeginDrag(data);
        }
    }

    // Center on closest if needed.
    public void OnEndDrag(PointerEventData data)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnEndDrag(data);
        }

        if (AllowElementSnapping)
        {
            CenterOnClosest();
        }
    }

    public void InitializeExistingItems()
    {
        // One-shot: children added to content after the first call are never registered here.
        if (existingItemsInitialized) { return; }

        // The default GetComponentsInChildren overload skips inactive GameObjects, so hidden items
        // are not registered.
        var existingItems = scrollRect.content.GetComponentsInChildren<ScrollListItem>();

        foreach (var existingItem in existingItems)
        {
            // Keys are GameObject names; on a clash the first item found is kept.
            if (listItems.ContainsKey(existingItem.name))
            {
                Debug.LogWarning("Trying to add a duplicate item " + existingItem.name + " to the list on " + transform.parent.name + "/" + transform.name);
                continue;
            }

            listItems.Add(existingItem.name, existingItem);
        }

        existingItemsInitialized = true;
    }

    public void PopulateList(Dictionary<string, Action> list, string currentValue = null, Dictionary<string, string> subtexts = null)
    {
        // Replaces all current items, and currentValue then selects and centres the matching one.
        CreateItems(list, subtexts);

        if (currentValue != null)
        {
            SelectItem(currentValue);
        }
    }

    public void PopulateList(Dictionary<string, Action> list, Dictionary<string, Texture> images, string currentValue = null, Dictionary<string, string> subtexts = null)
    {
        PopulateList(list, currentValue, subtexts);
        // Keys with no image keep whatever texture the item already had.
        SetTextures(images);
    }

    private void SetTextures(Dictionary<string, Texture> images)
    {
        // Covers every registered item, including those gathered by InitializeExistingItems.
        foreach (var item in listItems)
        {
            Texture image;
            if (images.TryGetValue(item.Key, out image))
            {
                item.Value.rawImage.texture = image;
            }
        }
    }

    private void CreateItems(Dictionary<string, Action> list, Dictionary<string, string> subtexts)
    {
        // Without a prototype this returns early and AddItem also refuses, so nothing changes.
        ClearList();
        foreach (var listItem in list.Keys)
        {
            var name = listItem;
            string subtext = null;
            if (subtexts != null && subtexts.ContainsKey(name))
            {
                subtext = subtexts[name];
            }
            // Items are created in the dictionary's enumeration order.
            AddItem(name, list[name], subtext);
        }
    }

    public void ClearList()
    {
        if (listItemProto == null)
        {
            Debug.LogWarning("List item prototype required to clear the list on " + transform.parent.name + "/" + transform.name);
            return;
        }

        foreach (var listItem in listItems.Values)
        {
            // Destroy is deferred to the end of the frame, but the dictionary is emptied at once,
            // so names can be reused immediately.
            Destroy(listItem.gameObject);
        }

        listItems.Clear();
        SelectedItem = null;
    }

    public ScrollListItem AddItem(string name, Action action, string subtext = null)
    {
        if (listItemProto == null)
        {
            Debug.LogWarning("List item prototype required to add an item to the list on " + transform.parent.name + "/" + transform.name);
            return null;
        }

        if (listItems.ContainsKey(name))
        {
            Debug.LogWarning("Trying to add a duplicate item " + name + " to the list on " + transform.parent.name + "/" + transform.name);
            return null;
        }

        // The clone is parented next to the prototype, so the prototype's parent must be the
        // list's layout.
        var item = listItemProto.transform.parent.InstantiateAndPrepare(listItemProto, true);
        // Selection runs before the caller's action, so the highlight, centring and SelectedItem
        // are updated first; a null action is allowed.
        Action finalAction = () =>
        {
            SelectItem(name);
            if (action != null)
            {
                action();
            }
        };
        // Setup renames the GameObject to name, which SelectItem matches against.
        item.Setup(this, name, finalAction, subtext);
        listItems.Add(name, item);
        return item;
    }

    public ScrollListItem AddItem(string name, Action action, Texture image, string subtext = null)
    {
        var item = AddItem(name, action, subtext);

        if (item == null)
            return null;

        item.rawImage.texture = image;
        return item;
    }

    public void RemoveItem(string name)
    {
        if (listItemProto == null)
        {
            Debug.LogWarning("List item prototype required to remove an item from the list on " + transform.parent.name + "/" + transform.name);
            return;
        }

        ScrollListItem item = null;
        // An unknown name leaves item null, and the Remove below does nothing.
        listItems.TryGetValue(name, out item);

        if (item != null)
        {
            Destroy(item.gameObject);
        }

        listItems.Remove(name);
    }

    public void SelectItem(string name)
    {
        // Matches on GameObject name, not the dictionary key, and deselects every other item; an
        // unknown name deselects all.
        foreach (var listItem in listItems.Values)
        {
            if (listItem.name == name)
            {
                listItem.Selected = true;
                CenterOnSelected(listItem);
            }
            else
            {
                listItem.Selected = false;
            }
        }
    }

    /// <summary>
    /// SelectedItem keeps its last value here; only ClearList resets it.
    /// </summary>
    public void DeselectAll()
    {
        foreach (var listItem in listItems.Values)
        {
            listItem.Selected = false;
        }
    }

    private void SetSelected(string name, bool selected)
    {
        ScrollListItem item = null;
        listItems.TryGetValue(name, out item);

        if (item != null)
        {
            item.Selected = selected;
        }
    }

    public void UpdateSelection(ScrollListItem item)
    {
        SelectedItem = item.name;
    }

    /// <summary>
    /// Overrides, such as HighlightedScrollList's, call this first and then resize their own
    /// visuals.
    /// </summary>
    protected virtual void CenterOnSelected(ScrollListItem item)
    {
        // Rect transform needs to have been initialized in order to get proper position / rect size
        if (gameObject.activeInHierarchy)
        {
            // Stops any earlier centring so only one coroutine drives the content at a time.
            StopScrolling();
            scrollRoutine = ScrollRoutine(item);
            StartCoroutine(scrollRoutine);
        }
        else
        {
            selectOnEnable = item;
        }
    }

    private void CenterOnClosest()
    {
        ScrollListItem closestElement = null;
        float shortestDistance = 0f;
        float distance = 0f;

        // Every item is deselected first, so only the winner ends up selected.
        foreach (var element in listItems.Values)
        {
            element.Selected = false;
            // Item x plus content x minus half the viewport width is the item's offset from the
            // viewport's centre; item 300 with content -280 and viewport 400 gives 180. Ties keep
            // the first item enumerated.
            distance = Mathf.Abs((element.transform as RectTransform).anchoredPosition.x + scrollRect.content.anchoredPosition.x - scrollRect.viewport.rect.width / 2.0f);
            if (closestElement == null)
            {
                closestElement = element;
                shortestDistance = distance;
            }
            else if (distance < shortestDistance)
            {
                shortestDistance = distance;
                closestElement = element;
            }
        }

        // Null only when the list is empty.
        if (closestElement == null)
        {
            return;
        }

        closestElement.Selected = true;
        // For items made by AddItem, this runs the wrapped action, which already selects and
        // centres by name; the next line restarts the centring anyway.
        closestElement.TriggerAction();
        CenterOnSelected(closestElement);
    }

    // Centers on selected element
    IEnumerator ScrollRoutine(ScrollListItem item)
    {
        // Calculate difference
        float offset;
        float currentPosition;

        transitionStatus = 0f;
        // Center on selected again
        yield return null;
        // Skips centring when content fits in the viewport, unless snapping wants every item
        // centred.
        if ((scrollRect.viewport.rect.width < scrollRect.content.rect.width || AllowElementSnapping))
        {
            // Content x that puts the item at the viewport centre: viewport 400 with item x 300
            // gives -100.
            offset = scrollRect.viewport.rect.width/2.0f - item.transform.localPosition.x;
            if (!AllowElementSnapping)
            {
                // Keeps the content's edges inside the viewport: with viewport 400 and content
                // 1000 the range is -600 to 0, so an item at x 50 (offset 150) clamps to 0.
                offset = Mathf.Clamp(offset, scrollRect.viewport.rect.width - scrollRect.content.rect.width, 0);
            }
            while (transitionStatus < 1.0f)
            {
                transitionStatus = transitionStatus + Time.smoothDeltaTime;
                // Lerping from the current position with a growing t eases out; once t reaches 1
                // the content lands exactly on offset.
                currentPosition = Mathf.Lerp(scrollRect.content.localPosition.x, offset, transitionStatus);
                scrollRect.content.SetLocalPositionX(currentPosition);
                yield return null;
            }
        }
    }

    private void StopScrolling()
    {
        scrollRect.StopMovement();
        if (scrollRoutine != null)
        {
            StopCoroutine(scrollRoutine);
        }
    }
}
