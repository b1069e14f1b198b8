/*
 * Fills a paged list with the assignments manager's current assignments and reloads when the
 * manager raises its update event. The loaded flag makes ShowMore add the items once per load.
 * Rows report expansion through SignalExpanded, and the view collapses whichever row was open
 * before.
 */
using UnityEngine;

public class AssignmentListView 
    : PagedListView<AssignmentItem, Assignment> 
{
    public Fader NoAssignments;

    bool loaded;
    AssignmentItem expandedItem;


    void Start()
    {
        SingletonBehaviour<AssignmentsManager>.Instance.AssignmentsUpdatedEvent += AssignmentsManager_AssignmentsUpdatedEvent;

        ShowMore();
    }

    void OnDestroy()
    {
        if (SingletonBehaviour<AssignmentsManager>.Instance != null)
        {
            SingletonBehaviour<AssignmentsManager>.Instance.AssignmentsUpdatedEvent -= AssignmentsManager_AssignmentsUpdatedEvent;
        }
    }


    void AssignmentsManager_AssignmentsUpdatedEvent()
    {
        this.Reload();
    }


    public override void ShowMore()
    {
        // ShowMore exits early after a successful load. If Assignments is still null, loaded stays
        // false, so a later call tries again.
        if (loaded) return;

        base.ShowMore();

        if (SingletonBehaviour<AssignmentsManager>.Instance.Assignments != null)
        {
            this.loaded = true;
            ShowItems(SingletonBehaviour<AssignmentsManager>.Instance.Assignments, false);
        }
    }


    public override void Reload()
    {
        // Clearing the flag lets the next ShowMore fill the list again with the updated
        // assignments.
        this.loaded = false;
        base.Reload();
    }


    protected override void ShowNoResults()
    {
        this.NoAssignments.Show();
    }


    protected override void HideNoResults()
    {
        this.NoAssignments.Hide();
    }


    public 
    void 
    SignalExpanded(
        AssignmentItem item)
    {
        // only one row is expanded at a time
        if (this.expandedItem != null && this.expandedItem != item)
        {
            // This setter call passes false, so the old row does not signal back.
            this.expandedItem.IsExpanded = false;
        }

        this.expandedItem = item;
    }


    /// <summary>
    /// Expand item with the given identifier
    /// </summary>
    public 
    void 
    ExpandById(
        string id)
    {
        // Only the first row with a matching Id is expanded. If no row matches, nothing changes.
        foreach (var item in Items)
        if (item.Assignment.Id == id)
        {
            item.IsExpanded = true;
            break;
        }
    }
}
