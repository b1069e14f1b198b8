/*
 * Each call to the overridden toggle hook flips the assigned GameObject's own active flag, hiding
 * it if shown and showing it if hidden.
 */
using UnityEngine;

public class DevGameObjectToggler : HiddenDevToggler
{
    public GameObject GameObjectToToggle;

    protected override void ToggleHiddenDevFeature()
    {
        GameObjectToToggle.SetActive(!GameObjectToToggle.activeSelf);
    }
}
