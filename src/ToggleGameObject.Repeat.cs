/*
 * Each Toggle call flips the target's own active flag; with no target set, the call has no effect.
 */
using UnityEngine;

public class ToggleGameObject : MonoBehaviour {
	public GameObject ObjectToToggle;

	public void Toggle()
	{
		if (ObjectToToggle == null)
		{
			return;
		}
		ObjectToToggle.SetActive(!ObjectToToggle.activeSelf);
	}
}
