/// <summary>
/// Closing detaches this popup from its parent tab event, finalizes that event's note and destroys
/// the popup at once, without fading.
/// </summary>
public class PropertySelectionPopup : PositionedPopup
{
    protected EditorTabEvent parentTabEvent;

    public void SetParentEditorTabEvent(EditorTabEvent editorTabEvent)
    {
        parentTabEvent = editorTabEvent;
    }

    public void ClosePopup()
    {
        parentTabEvent.SetAttachedPropertySelectionPopup(null);
        parentTabEvent.FinalizeNote();
        Destroy(gameObject);
    }
}
