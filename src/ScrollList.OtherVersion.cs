/*
 * Shows a horizontal list of named, clickable items, built from a hidden prototype inside a
 * ScrollRect. Selecting an item centers it by animating the content's x position in a coroutine.
 * Items are stored by name. PopulateList clears and rebuilds them from a name-to-action map, and
 * clicking an item selects and centers it before running its action. Drag, begin-drag, end-drag
 * and scroll events are also passed to an optional parent ScrollRect so both can move together.
 * With AllowElementSnapping on, ending a drag selects and triggers the item nearest the viewport's
 * middle. A centering request made while the object is inactive is stored and replayed in
 * OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollList : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IScrollHandler
{
    public ScrollRect scrollRect;
    public ScrollListItem listItemProto;
    [Tooltip("Makes it possible to drag two scroll rects at the same time")]
    public ScrollRect parentScrollRect;

    /// <summary>
    /// Lerp progress of the current centering animation. It is reset to 0 at the start and raised
    /// by frame time, and the animation ends once it reaches 1.
    /// </summary>
    private float transitionStatus;
    /// <summary>
    /// Handle to the running centering coroutine, kept so StopScrolling can stop it before another
    /// starts or when the user drags.
    /// </summary>
    private IEnumerator scrollRoutine;
    private Dictionary<string, ScrollListItem> listItems = new Dictionary<string, ScrollListItem>();
    /// <summary>
    /// Item whose centering was requested while the object was inactive in the hierarchy, when a
    /// coroutine can't be started. OnEnable centers it and then clears this field.
    /// </summary>
    private ScrollListItem selectOnEnable;
    /// <summary>
    /// Guards InitializeExistingItems so the content's children are scanned only once.
    /// </summary>
    private bool existingItemsInitialized;

    public bool AllowElementSnapping { get; set; }
    /// <summary>
    /// Name of the last item whose Selected was set to true, written back through UpdateSelection
    /// from ScrollListItem's setter. Only ClearList resets it to null.
    /// </summary>
    public string SelectedItem { get; private set; }

    void Awake()
    {
        // Hides the template so that only its clones appear in the list.
        if (listItemProto != null && listItemProto.gameObject.activeSelf)
        {
            listItemProto.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (selectOnEnable != null)
        {
            CenterOnSelected(selectOnEnable);
            selectOnEnable = null;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Any drag cancels a running centering animation and the ScrollRect's own movement, so the
        // drag isn't fought by either.
        StopScrolling();
        if (parentScrollRect != null)
        {
            parentScrollRect.OnDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnEndDrag(eventData);
        }

        if (AllowElementSnapping)
        {
            CenterOnClosest();
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnScroll(eventData);
        }
    }

    public void InitializeExistingItems()
    {
        if (existingItemsInitialized)
        {
            return;
        }

        // Items already placed under the content are registered by their GameObject name. When a
        // name appears twice, the first item is kept and a warning is logged.
        ScrollListItem[] existing = scrollRect.content.GetComponentsInChildren<ScrollListItem>();
        foreach (var item in existing)
        {
            if (listItems.ContainsKey(item.name))
            {
                Debug.LogWarning("Trying to add a duplicate item " + item.name + " to the list on " + transform.parent.name + "/" + transform.name);
            }
            else
            {
                listItems.Add(item.name, item);
            }
        }

        existingItemsInitialized = true;
    }

    public void PopulateList(Dictionary<string, System.Action> mapping, string selected = null, Dictionary<string, string> customTexts = null)
    {
        CreateItems(mapping, customTexts);
        if (selected != null)
        {
            SelectItem(selected);
        }
    }

    /// <summary>
    /// Textures are applied after the rebuild and matched to items by name. Items with no entry
    /// keep their current image.
    /// </summary>
    public void PopulateList(Dictionary<string, System.Action> mapping, Dictionary<string, Texture> textures, string selected = null, Dictionary<string, string> customTexts = null)
    {
        PopulateList(mapping, selected, customTexts);
        SetTextures(textures);
    }

    private void SetTextures(Dictionary<string, Texture> textures)
    {
        foreach (var item in listItems)
        {
            Texture texture;
            if (textures.TryGetValue(item.Key, out texture))
            {
                item.Value.rawImage.texture = texture;
            }
        }
    }

    private void CreateItems(Dictionary<string, System.Action> mapping, Dictionary<string, string> customTexts)
    {
        ClearList();
        // Items are added in the dictionary's enumeration order. A customTexts entry changes only
        // the shown caption, and the key stays the item's name.
        foreach (string itemName in mapping.Keys)
        {
            string customText = null;

            if (customTexts != null && customTexts.ContainsKey(itemName))
            {
                customText = customTexts[itemName];
            }

            AddItem(itemName, mapping[itemName], customText);
        }
    }

    public void ClearList()
    {
        // When the prototype is missing, nothing is destroyed and the list keeps all of its items.
        if (listItemProto == null)
        {
            Debug.LogWarning("List item prototype required to clear the list on " + transform.parent.name + "/" + transform.name);
            return;
        }

        foreach (var item in listItems.Values)
        {
            Object.Destroy(item.gameObject);
        }

        listItems.Clear();
        SelectedItem = null;
    }

    public ScrollListItem AddItem(string name, System.Action onClick, string optionalFakeCaption = null)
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

        ScrollListItem newItem = listItemProto.transform.parent.InstantiateAndPrepare<ScrollListItem>(listItemProto, true);
        // Wraps the caller's action so that a click first selects and centers this item and then
        // runs the action. A null action is allowed.
        System.Action onClickWithCenter = delegate
        {
            SelectItem(name);
            if (onClick != null)
            {
                onClick();
            }
        };
        newItem.Setup(this, name, onClickWithCenter, optionalFakeCaption);
        listItems.Add(name, newItem);
        return newItem;
    }

    public ScrollListItem AddItem(string name, System.Action onClick, Texture texture, string optionalFakeCaption = null)
    {
        // Returns null without setting a texture whenever the plain overload refuses the item.
        ScrollListItem newItem = AddItem(name, onClick, optionalFakeCaption);
        if (newItem == null)
        {
            return null;
        }

        newItem.rawImage.texture = texture;
        return newItem;
    }

    public void RemoveItem(string name)
    {
        if (listItemProto == null)
        {
            Debug.LogWarning("List item prototype required to remove an item from the list on " + transform.parent.name + "/" + transform.name);
            return;
        }

        ScrollListItem listItem;
        // An unknown name ends with nothing destroyed. SelectedItem is not changed here even when
        // the removed item was the selected one.
        listItems.TryGetValue(name, out listItem);

        if (listItem != null)
        {
            Object.Destroy(listItem.gameObject);
        }
        listItems.Remove(name);
    }

    /// <summary>
    /// Matches on the GameObject name, which ScrollListItem.Setup sets to the item name. Every
    /// other item is deselected, so a name with no match leaves all items deselected.
    /// </summary>
    public void SelectItem(string name)
    {
        foreach (var item in listItems.Values)
        {
            if (item.name == name)
            {
                item.Selected = true;
                CenterOnSelected(item);
            }
            else
            {
                item.Selected = false;
            }
        }
    }

    public void DeselectAll()
    {
        foreach (var item in listItems.Values)
        {
            item.Selected = false;
        }
    }

    public void UpdateSelection(ScrollListItem item)
    {
        SelectedItem = item.name;
    }

    protected virtual void CenterOnSelected(ScrollListItem item)
    {
        // An inactive list only remembers the item, and a later request overwrites an earlier one.
        // StopScrolling runs first so that only one centering coroutine moves the content at a
        // time.
        if (gameObject.activeInHierarchy)
        {
            StopScrolling();
            scrollRoutine = ScrollRoutine(item);
            StartCoroutine(scrollRoutine);
        }
        else
        {
            selectOnEnable = item;
        }
    }

    /// <summary>
    /// Deselects every item, then selects the one nearest the viewport's middle, runs its action
    /// and centers it. An empty list changes nothing.
    /// </summary>
    private void CenterOnClosest()
    {
        ScrollListItem closestItem = null;
        float closestDistance = 0f;
        foreach (var listItem in listItems.Values)
        {
            listItem.Selected = false;
            // The item's x plus the content offset, less half the viewport width, gives its distance
            // from the viewport's middle. For example, an item at 300 with the content at 120 and a
            // viewport of 800 gives 20. On a tie the earlier item wins.
            float distance = Mathf.Abs((listItem.transform as RectTransform).anchoredPosition.x + scrollRect.content.anchoredPosition.x - scrollRect.viewport.rect.width / 2f);

            if (closestItem == null)
            {
                closestItem = listItem;
                closestDistance = distance;
            }
            else if (distance < closestDistance)
            {
                closestDistance = distance;
                closestItem = listItem;
            }
        }

        if (closestItem == null)
        {
            return;
        }

        closestItem.Selected = true;
        // For items made by AddItem, the action already selects and centers the item. The explicit
        // call below also centers items that were registered without Setup.
        closestItem.TriggerAction();
        CenterOnSelected(closestItem);
    }

    private void StopScrolling()
    {
        scrollRect.StopMovement();
        if (scrollRoutine != null)
        {
            StopCoroutine(scrollRoutine);
        }
    }

    private IEnumerator ScrollRoutine(ScrollListItem selected)
    {
        transitionStatus = 0f;
        // Waits one frame before reading sizes and positions.
        yield return null;

        // Moves only when the content is wider than the viewport or snapping is on.
        if (scrollRect.viewport.rect.width < scrollRect.content.rect.width || AllowElementSnapping)
        {
            // With a viewport 800 wide and an item at x 300, the target is 100. Without snapping,
            // content 1000 wide limits the target to the range -200 to 0, so it becomes 0.
            float targetX = scrollRect.viewport.rect.width / 2f - selected.transform.localPosition.x;
            if (!AllowElementSnapping)
            {
                targetX = Mathf.Clamp(targetX, scrollRect.viewport.rect.width - scrollRect.content.rect.width, 0f);
            }

            while (transitionStatus < 1f)
            {
                transitionStatus += Time.smoothDeltaTime;
                // Lerps from the current position rather than the start, with a factor that grows
                // each frame. The motion eases out and lands exactly on the target once the factor
                // reaches 1, after about one second.
                float posX = Mathf.Lerp(scrollRect.content.localPosition.x, targetX, transitionStatus);
                scrollRect.content.SetPosition(x: posX);
                yield return null;
            }
        }

    }
}
