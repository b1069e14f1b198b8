/*
 * Each call flips the assigned GameObject's active state; an unassigned reference is ignored.
 */
using UnityEngine;

public class ToggleGameObject : MonoBehaviour
{
    public GameObject ObjectToToggle;

    // Called by UGUI Button
    public void Toggle()
    {
        if (ObjectToToggle == null)
            return;

        ObjectToToggle.SetActive(!ObjectToToggle.activeSelf);
    }
}
