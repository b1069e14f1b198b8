/*
 * Pins the range marker's root to vertical anchored position zero, keeping its horizontal
 * position, each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoKeyLabeledRange : MonoBehaviour
{
    public Text label;
    public RectTransform rootRect;
    public RectTransform rangeRect;


	public void ResetVerticalPosition()
	{
		var fixedPosition = rootRect.anchoredPosition;
		fixedPosition.y = 0;
		rootRect.anchoredPosition = fixedPosition;
	}

    void OnEnable()
    {
        ResetVerticalPosition();
    }
}
