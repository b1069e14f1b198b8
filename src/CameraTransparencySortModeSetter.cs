/*
 * Applies the chosen transparency sort mode to this GameObject's Camera once in Awake, then
 * removes only this component.
 */
using UnityEngine;

public class CameraTransparencySortModeSetter : MonoBehaviour 
{
    public TransparencySortMode sortMode;

	void Awake ()
	{
		GetComponent<Camera>().transparencySortMode = sortMode;
		Destroy(this);
	}
}
