/*
 * Closes by detaching itself from its parent tab event, finalizing that note and destroying
 * itself; SetParentEditorTabEvent must be called first.
 */
using UnityEngine;

public class PropertySelectionPopup : MonoBehaviour 
{
  protected EditorTabEvent parentTabEvent;

  public void SetParentEditorTabEvent(EditorTabEvent parent)
  {
    parentTabEvent = parent;
  }

  public void ClosePopup()
  {
    parentTabEvent.SetAttachedPropertySelectionPopup(null);
    parentTabEvent.FinalizeNote(true, false, false);
    Destroy(this.gameObject);
  }
}
