/*
 * Toggling the hidden dev feature flips the assigned object between active and inactive.
 */
using UnityEngine;

public class DevGameObjectToggler : HiddenDevToggler {
	public GameObject GameObjectToToggle;

	protected override void ToggleHiddenDevFeature() {
		GameObjectToToggle.SetActive(!GameObjectToToggle.activeSelf);
	}
}
