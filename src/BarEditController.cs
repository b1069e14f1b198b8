using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Maintains a mass selection of bars on the score editor and pops up work options (insert, remove)
/// </summary>
public class BarEditController : MonoBehaviour
{
	/// <summary>
	/// This is both the stagger between bars and the length of each bar's scale tween. Delays run
	/// 0, 0.08, ... 0.48, 0.56, then stop growing, so the eighth and later bars in between start
	/// together.
	/// </summary>
	private const float ColorAnimateTime = 0.08f;

	/// <summary>
    /// The max delay before a bar's color animation starts
    /// Once it is reached, the remaining bars all start animating at the same time
    /// </summary>
    private const float MaxColorAnimateTime = 0.5f;
    
    [SerializeField]
	private Color defaultColor;

	[SerializeField]
	private Color selectedColor;

	[SerializeField]
	private BarEditPopup barEditPopupPrefab;

	/// <summary>
	/// The item the popup would open for
	/// </summary>
	private BarEditItem activeItem;

	/// <summary>
	/// The selected bars on which the work could be done
	/// </summary>
	private List<BarEditItem> selectedItems = new List<BarEditItem>();

	/// <summary>
	/// Callback to be invoked when one of the work item on the popup is clicked
	/// </summary>
	public ActionWithGameObjectCallback EditorActionCallback { get; set; }

	/// <summary>
	/// Registers a bar item with BarEditController
	/// </summary>
	/// <param name="item">
	/// Bar item to be registered
	/// </param>
	public void AddItem(BarEditItem item)
	{
		item.SetOnClickCallback(OnItemClick);
	}

	/// <summary>
	/// Gets the selected items
	/// </summary>
	/// <returns>A list of items representing the selected items</returns>
	public List<BarEditItem> GetSelections()
	{
		// This returns the live list, not a copy, so changes made by the caller alter the
		// selection.
		return selectedItems;
	}

	/// <summary>
	/// Gets the active item
	/// </summary>
	/// <returns>The item whose associated work popup is open</returns>
	public BarEditItem GetActiveItem()
	{
		return activeItem;
	}

	/// <summary>
	/// Clears selections
	/// </summary>
	public void ClearSelections()
	{
		for (int index = 0; index < selectedItems.Count; index++)
		{
			var item = selectedItems[index];
			item.SetColor(defaultColor, false);

			if (item == activeItem)
			{
				// Only the active item holds open popups, since selecting another bar closes the
				// previous ones first.
				CloseItemPopups(item);
			}
		}
		selectedItems.Clear();
		activeItem = null;
	}

	/// <summary>
	/// Callback called when a bar item is clicked
	/// </summary>
	/// <param name="clickedItem">
	/// The item that is clicked
	/// </param>
	/// <param name="isLongClick">
	/// If true, that indicates a bar item was long pressed, in which case we may need to select a group of
	/// bar items
	/// </param>
	private void OnItemClick(BarEditItem clickedItem, bool isLongClick)
	{
		if (isLongClick)
		{
			// A long press on a selected bar clears the whole selection, not just that bar.
			if (selectedItems.Contains(clickedItem))
			{
				ClearSelections();
			}
			else
			{
				SelectItemsUpTo(clickedItem);
			}
		}
		else
		{
            if (selectedItems.Contains(clickedItem))
            {
                SelectItem(clickedItem, false);
            }
            else
            {
                SelectItem(clickedItem, true);
            }
		}
	}

	/// <summary>
	/// Selects the specific item by adding it to the selectedItems list
	/// and by opening the action popup.
	/// </summary>
	/// <param name="item">
	/// Item that is to be selected
	/// </param>
	private void SelectItem(BarEditItem item, bool isSelected, bool shouldReopenPreviousPopup = true)
	{
		if (item == null) return;

		if (isSelected)
		{
			// Select item
		    selectedItems.Add(item);
		    item.SetColor(selectedColor, true);

			// Close popup for already active item
			if (activeItem != null)
			{
				// Only the last selected bar shows popups, so the previous bar's popups are closed
				// first.
				activeItem.ClosePopups();
			}

			OpenItemPopups(item);
		}
		else
		{
			item.SetColor(defaultColor, false);
			// Deselect item
			selectedItems.Remove(item);
			// Popups move to the most recently added remaining bar. Deselecting a bar that isn't
			// active reopens the popups on the active bar so they show the new count.
			if (item == activeItem)
			{
				CloseItemPopups(item);

				if (shouldReopenPreviousPopup && selectedItems.Count > 0)
				{
					// Open popups for the item on which the action is applied
					OpenItemPopups(selectedItems[selectedItems.Count - 1]);
				}
			}
			else if (activeItem != null)
			{
				CloseItemPopups(activeItem);
				OpenItemPopups(activeItem);
			}
		}
	}

    /// <summary>
    /// Opens the appropriate popups associated with the item
    /// </summary>
    /// <param name="item">
    /// Item for which the popup is to be shown
    /// </param>
    private void OpenItemPopups(BarEditItem item)
    {
        // These are two separate popups, each with one action enabled, placed 250 units above the
        // bar and 150 apart.
        item.SetAddBarPopup(OpenBarEditPopup(item.gameObject, new Vector2(0f, 250f), EditorAction.BarsInsert));
        item.SetRemoveBarPopup(OpenBarEditPopup(item.gameObject, new Vector2(150f, 250f), EditorAction.BarsRemove));
        activeItem = item;
    }

    /// <summary>
    /// Closes the active item's popup
    /// </summary>
    /// <param name="item">
    /// An item whose popup is open
    /// </param>
    private void CloseItemPopups(BarEditItem item)
    {
        item.ClosePopups();
    }

	/// <summary>
    /// Selects bars that fall between the closest selected item and the specified item
    /// </summary>
    /// <param name="itemSelectUpTo">
    /// The item upto which selection is to be done
    /// </param>
    private void SelectItemsUpTo(BarEditItem itemSelectUpTo)
	{
	    // Find the group member that is closest to the item which was clicked
	    BarEditItem selectionFromItem = null;
	    // Starting from the nearest selected bar means no other selected bar has an onset strictly
	    // between the two, so the group pass adds no duplicates.
	    for (int index = 0; index < selectedItems.Count; index++)
	    {
	        var item = selectedItems[index];

	        // Skip the item that is being clicked on
	        if (item == itemSelectUpTo)
	        {
	            continue;
	        }

	        float tickDistance = Mathf.Abs(item.OnsetTick - itemSelectUpTo.OnsetTick);
	        if (selectionFromItem == null)
	        {
	            // Assume the first item in the list is closest to the selectUpToItem
	            selectionFromItem = item;
	        }
	        else if (Mathf.Abs(selectionFromItem.OnsetTick - itemSelectUpTo.OnsetTick) > tickDistance)
	        {
	            // We have found an item that is closest to the selectUpToItem
	            selectionFromItem = item;
	        }
	    }

        // With nothing else selected, a long press does nothing, so the first bar can only be
        // picked by tap.
        if (selectionFromItem == null)
        {
            // No other item is selected, so there is nothing to select from
            return;
        }

        DoGroupSelection(selectionFromItem, itemSelectUpTo);
    }

    /// <summary>
    /// Walks through the list of items and selects items who's bar numbers fall between selectionFromItem and selectionUpToItem.
    /// </summary>
    /// <param name="selectionFromItem">
    /// One of the items selected previously, on which one of the work items executed
    /// </param>
    /// <param name="selectionUpToItem">
    /// The item upto which selection is to happen
    /// </param>
    private void DoGroupSelection(BarEditItem selectionFromItem, BarEditItem selectionUpToItem)
    {
        float delay = 0f;
        // Candidates are the active BarEditItems under the clicked bar's parent, visited in
        // hierarchy order. The delays follow that order, not the tick distance from the start bar.
        var items = selectionUpToItem.transform.parent.GetComponentsInChildren<BarEditItem>();
        for (int index = 0; index < items.Length; index++)
        {
            var item = items[index];
            if (!IsTickInRange(item.OnsetTick, selectionFromItem.OnsetTick, selectionUpToItem.OnsetTick))
            {
                continue;
            }

            if (item == selectionUpToItem)
            {
                // The end bar goes through SelectItem, so it is added last and becomes the active
                // item with popups. By the time it runs, every bar in between is already in
                // selectedItems, so the remove popup counts the whole range.
                this.DelayedCall(delay, () => SelectItem(selectionUpToItem, true));
            }
            else
            {
                // The bar is added at once while its color change is delayed, so the selection is
                // complete before any animation finishes.
                selectedItems.Add(item);
                // item is declared inside the loop, so each delayed call colors its own bar.
                this.DelayedCall(delay, () => item.SetColor(selectedColor, true, ColorAnimateTime));

                if (delay < MaxColorAnimateTime)
                {
                    delay += ColorAnimateTime;
                }
            }
        }
    }

    /// <summary>
    /// The range is open on the start side: the start bar is left out because it is already
    /// selected, and the end bar is included. E.g. from 960 to 3840 takes 1920, 2880 and 3840; from
    /// 3840 back to 960 takes 960, 1920 and 2880.
    /// </summary>
    private bool IsTickInRange(int tick, int fromTick, int upToTick)
    {
        // Forward selection
		// +---------------------+
		// 0----:--S--:----U-----|---..........--|
		// Backward selection
		// +-------------------------+
		// 0------:----U----:---S---|---...........|
        return ((tick > fromTick && tick <= upToTick) || (tick >= upToTick && tick < fromTick));
    }

	/// <summary>
	/// Opens the bar edit popup for one of the work items.
	/// </summary>
	/// <param name="parent">
	/// The bar item to which the popup is to be attached
	/// </param>
	/// <param name="adjustedPosition">
	/// A movement adjustment required to position the popup appropriately
	/// </param>
	/// <param name="workItem">
	/// The popup will be enabled for this work item
	/// </param>
	/// <returns>
	/// A bar edit popup instance
	/// </returns>
	private BarEditPopup OpenBarEditPopup(GameObject parent, Vector2 adjustedPosition, EditorAction workItem)
	{
	    // The popup is parented to the bar, so the offsets are local to it and the popup moves
	    // with it.
	    BarEditPopup popupInstance = parent.transform.InstantiateAndPrepare<BarEditPopup>(barEditPopupPrefab, false, null);
	    popupInstance.transform.localPosition = adjustedPosition;
	    // The callback is read when the popup opens, so replacing EditorActionCallback later does
	    // not reach popups already open.
	    popupInstance.SetActionCallback(EditorActionCallback);
	    popupInstance.SetActionActive(EditorAction.BarsInsert, workItem == EditorAction.BarsInsert);
	    popupInstance.SetActionActive(EditorAction.BarsRemove, workItem == EditorAction.BarsRemove);
		// SelectItem adds the bar before opening popups, so this count includes it.
		popupInstance.NoOfSelectedBars = selectedItems.Count;

		return popupInstance;
	}

	/// <summary>
	/// Callback invoked when a bar item is clicked or long clicked
	/// </summary>
	public delegate void ItemClickCallback(BarEditItem item, bool isLongClick);
}
