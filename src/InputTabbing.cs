/*
 * Gives keyboard Tab and Shift+Tab navigation between UI selectables, using their down and up
 * navigation links. When there is no next element in that direction, it walks the opposite way to
 * the far end and wraps. For fields A, B and C, Tab on C finds nothing below and climbs back to A.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputTabbing : MonoBehaviour
{
    private void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == null) return;

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable current = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
            if (current == null) return;

            bool shiftTab = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Tab moves down and Shift+Tab moves up.
            Selectable nextAvailable = shiftTab ? current.FindSelectableOnUp() : current.FindSelectableOnDown();

            if (nextAvailable == null)
            {
                nextAvailable = current;
                Selectable next;
                if (shiftTab)
                {
                    // Shift+Tab at the top walks down to the last selectable.
                    while ((next = nextAvailable.FindSelectableOnDown()) != null)
                    {
                        nextAvailable = next;
                    }
                }
                else
                {
                    // Tab at the bottom walks up to the first selectable.
                    while ((next = nextAvailable.FindSelectableOnUp()) != null)
                    {
                        nextAvailable = next;
                    }
                }
            }

            InputField input = nextAvailable.GetComponent<InputField>();
            if (input != null)
            {
                // A simulated click starts editing in the field. Selection alone would not
                // activate its text input.
                input.OnPointerClick(new PointerEventData(EventSystem.current));
            }

            EventSystem.current.SetSelectedGameObject(nextAvailable.gameObject);
        }
    }
}
