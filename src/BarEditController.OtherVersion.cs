/*
 * Tracks which bar items are selected, colors them, and keeps insert and remove popups open on one
 * active item. AddItem routes each item's click to OnItemClick: a plain click toggles that item,
 * while a swipe-end click either clears everything (if the item was selected) or selects every bar
 * between the nearest selected bar and the clicked one, with a staggered color animation. Each
 * popup is given the selected-bar count when it opens, so deselecting reopens the active item's
 * popups to refresh it. Awake creates the selection list and must run before any other call.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarEditController : MonoBehaviour
{    
    /// <summary>
    /// Delay step between items in a staggered group color animation.
    /// </summary>
    private const float ColorAnimateTime = 0.08f;
    /// <summary>
    /// Once the accumulated delay reaches this, it stops growing.
    /// </summary>
    private const float MaxColorAnimateTime = 0.5f;

    [SerializeField] private Color defaultColor;
    [SerializeField] private Color selectedColor;
    [SerializeField] private BarEditPopup barEditPopupPrefab;

    private BarEditItem activeItem;
    /// <summary>
    /// Order matters: the last element gets the popups when the active item is deselected.
    /// </summary>
    private List<BarEditItem> selectedItems;

    public delegate void ClickDelegate(BarEditItem item, bool isSwipeSelect);
    
    public GlobalDefines.EditorActionCallback EditorActionCallback { get; set; }

    private void Awake()
    {
        selectedItems = new List<BarEditItem>();
    }

    public void AddItem(BarEditItem item)
    {
        item.SetOnClickCallback(OnItemClick);
    }

    public List<BarEditItem> GetSelections()
    {
        // Returns the live list, so callers see and share later changes.
        return selectedItems;
    }

    public BarEditItem GetActiveItem()
    {
        return activeItem;
    }
    
    public void ClearSelections()
    {
        for (int i = 0; i < selectedItems.Count; i++)
        {
            BarEditItem item = selectedItems[i];
            
            item.SetColor(defaultColor);

            if (item == activeItem)
            {
                // Only the active item has popups open, so only it needs closing.
                CloseItemPopups(item);
            }
        }

        selectedItems.Clear();
        activeItem = null;
    }

    private void OnItemClick(BarEditItem item, bool isSwipeEndPos)
    {
        if (isSwipeEndPos)
        {
            if (selectedItems.Contains(item))
            {
                // A swipe ending on a selected item clears the whole selection.
                ClearSelections();
            }
            else
            {
                SelectItemsUpTo(item);
            }
            return;
        }

        if (selectedItems.Contains(item))
        {
            SelectItem(item, false);
        }
        else
        {
            SelectItem(item, true);
        }
    }

    private void SelectItem(BarEditItem item, bool toggle, bool showPopups = true)
    {
        // A destroyed Unity object also compares equal to null, so destroyed items are skipped.
        if (item == null || item.gameObject == null)
        {
            return;
        }

        if (toggle)
        {
            selectedItems.Add(item);
            item.SetColor(selectedColor, true);

            if (activeItem != null)
            {
                // The previous popups close first so only one item shows them.
                activeItem.ClosePopups();                
            }
            OpenItemPopups(item);
        }
        else
        {
            item.SetColor(defaultColor);
            selectedItems.Remove(item);

            // If user just deselected the active item, we need to close its popup too.
            if (item == activeItem)
            {
                CloseItemPopups(item);

                // Finally, show popup for the last selected item (provided there are any).
                if (showPopups && selectedItems.Count > 0)
                {
                    // The most recently added item becomes the new active item.
                    OpenItemPopups(selectedItems[selectedItems.Count - 1]);
                }
            }
            // Reopened so the active bar's popups show the new bar count.
            else if (activeItem != null)
            {
                CloseItemPopups(activeItem);
                OpenItemPopups(activeItem);
            }
        }
    }

    private void OpenItemPopups(BarEditItem item)
    {
        // Insert and remove popups sit side by side above the item, each with only its own action
        // enabled.
        item.SetAddBarPopup(OpenBarEditPopup(item.gameObject, new Vector2(0, 250), GlobalDefines.TrackEditorActionType.BarsInsert));
        item.SetRemoveBarPopup(OpenBarEditPopup(item.gameObject, new Vector2(150, 250), GlobalDefines.TrackEditorActionType.BarsRemove));               
        
        activeItem = item;
    }

    private void CloseItemPopups(BarEditItem item)
    {
        item.ClosePopups();        
    }

    private void SelectItemsUpTo(BarEditItem endItem)
    {
        BarEditItem startItem = null;
        
        for (int i = 0; i < selectedItems.Count; i++)
        {
            BarEditItem item = selectedItems[i];  
            if (item == endItem)
            {
                continue;
            }
            
            // Picks the selected item with the nearest onset tick; ties keep the first found.
            // Example: selected ticks 0 and 1920 with the end at 3840 give 1920, at distance 1920
            // against 3840.
            float newDist = Mathf.Abs(item.OnsetTick - endItem.OnsetTick);
            if (startItem == null || Mathf.Abs(startItem.OnsetTick - endItem.OnsetTick) > newDist)
            {
                startItem = item;
            }
        }

        if (startItem == null)
        {
            return;
        }

        DoGroupSelection(startItem, endItem);
    }

    private void DoGroupSelection(BarEditItem startItem, BarEditItem endItem)
    {
        float strokeTime = 0;        

        // Scans every BarEditItem under the end item's parent, in hierarchy order.
        BarEditItem[] items = endItem.transform.parent.GetComponentsInChildren<BarEditItem>();
        for (int i = 0; i < items.Length; i++)
        {
            BarEditItem item = items[i];

            if (IsTickInRange(item.OnsetTick, startItem.OnsetTick, endItem.OnsetTick))
            {
                if (item == endItem)
                {
                    // The end item goes through SelectItem so it opens the popups, and by then
                    // every range item is already in the list, so the popups show the full count.
                    Helpers.InvokeDelayedActionWithUnscaledDeltaTime(this, strokeTime, () => { SelectItem(endItem, true); });
                }
                else
                {
                    selectedItems.Add(item);
                    Helpers.InvokeDelayedActionWithUnscaledDeltaTime(this, strokeTime, () => { item.SetColor(selectedColor, true, ColorAnimateTime); });
                    
                    // The delay grows 0.08 per item until it reaches 0.5: 0, 0.08, ... 0.48, then
                    // about 0.56, where it stays for the rest.
                    if (strokeTime < MaxColorAnimateTime)
                    {
                        strokeTime += ColorAnimateTime;
                    }                    
                }
            }
        }
    }

    private bool IsTickInRange(int item, int start, int end)
    {
        // Excludes start, which is already selected, and includes end, in either direction.
        // Example: start 1920 and end 3840 take 2880 and 3840 but not 1920; start 3840 and end
        // 1920 take 1920 and 2880.
        return (item > start && item <= end) || (item >= end && item < start);
    }

    private BarEditPopup OpenBarEditPopup(GameObject parent, Vector2 position, GlobalDefines.TrackEditorActionType type)
    {
        BarEditPopup popup = CreateChildGameObject.InstantiateAndPrepare<BarEditPopup>(parent.transform, barEditPopupPrefab);
        popup.transform.localPosition = position;

        popup.SetActionCallback(EditorActionCallback);
        popup.SetActionActive(GlobalDefines.TrackEditorActionType.BarsInsert, type == GlobalDefines.TrackEditorActionType.BarsInsert);
        popup.SetActionActive(GlobalDefines.TrackEditorActionType.BarsRemove, type == GlobalDefines.TrackEditorActionType.BarsRemove);

        // Count at the moment the popup opens; it is not updated later.
        popup.NoOfSelectedBars = selectedItems.Count; 

        return popup;
    }
}
