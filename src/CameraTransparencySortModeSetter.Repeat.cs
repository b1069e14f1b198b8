/*
 * Sets this object's camera sort mode once in Awake, then removes itself.
 */
using UnityEngine;

public class CameraTransparencySortModeSetter : MonoBehaviour {
    public TransparencySortMode sortMode;
    void Awake ()
    {
        this.GetComponent<Camera>().transparencySortMode = sortMode;
        Destroy(this);
    }
}
