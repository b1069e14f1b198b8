using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Makes the tab-key behave the way we like it, i.e. tab moves from top to bottom, while shift+tab moves from bottom to top.
/// This class makes the group of inputs circular, i.e. pressing tab on the bottom input will take you to the top.
/// </summary>
public class InputTabbing : MonoBehaviour {
   // Update is called once per frame
   void Update() {
      if (EventSystem.current.currentSelectedGameObject == null || !Input.GetKeyDown(KeyCode.Tab)) {
         return;
      }

      // Order follows each Selectable's navigation links, not the hierarchy. Objects without a
      // Selectable are ignored.
      Selectable currentSelected = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
      if (currentSelected == null) {
         return;
      }

      bool moveUp = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

      Selectable nextSelectable = moveUp ? currentSelected.FindSelectableOnUp() : currentSelected.FindSelectableOnDown();
      // At the end of the chain, walk the other way until no neighbour is left, so Tab wraps from
      // bottom to top and Shift+Tab from top to bottom.
      if (nextSelectable == null) {
         // We're at the boundary, so find the opposite boundary element.
         nextSelectable = currentSelected;

         Selectable searchResult;
         if (moveUp) {
            // Search down to the bottom-most element.
            while ((searchResult = nextSelectable.FindSelectableOnDown()) != null) {
               nextSelectable = searchResult;
            }
         } else {
            // Search up to the top-most element.
            while ((searchResult = nextSelectable.FindSelectableOnUp()) != null) {
               nextSelectable = searchResult;
            }
         }
      }

      InputField nextInput = nextSelectable.GetComponent<InputField>();
      if (nextInput != null) {
         // Activate the next input field as if it was clicked.
         nextInput.OnPointerClick(new PointerEventData(EventSystem.current));
      }

      // Set next selection
      EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject);
    }
}
