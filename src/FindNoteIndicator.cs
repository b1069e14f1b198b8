using UnityEngine;

/// <summary>
/// This component controls showing the
/// enabled and disabled UI for the object which
/// needs to indicate some kind of state
/// </summary>
public class FindNoteIndicator : MonoBehaviour
{
	public GameObject DisabledUI;
	public GameObject EnabledUI;

	/// <summary>
	/// Effects start from the enabled object, whatever the current state.
	/// </summary>
	public Vector3 EffectPosition { get { return EnabledUI.transform.position; } }

	/// <summary>
	/// Exactly one of the two objects is active after any call.
	/// </summary>
	public void SetEnabled(bool enabled = true)
	{
		DisabledUI.SetActive(!enabled);
		EnabledUI.SetActive(enabled);
	}
}
