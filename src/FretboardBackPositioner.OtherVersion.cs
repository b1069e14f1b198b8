/*
 * Moves this object along local Z to 0.525 times the span of the fretboard strings, redoing it
 * each time the strings are rebuilt.
 */
using UnityEngine;

public class FretboardBackPositioner : MonoBehaviour
{
    public GtrStringObjects fretboardStrings;

    void Awake()
    {
        // With no strings assigned, the object is never moved.
        if (this.fretboardStrings != null)
        {
            this.fretboardStrings.OnStringSpacingChanged += HandleOnStringSpacingChanged;
        }
    }

    void OnDestroy()
    {
        if (this.fretboardStrings != null)
        {
            this.fretboardStrings.OnStringSpacingChanged -= HandleOnStringSpacingChanged;
        }
    }

    void HandleOnStringSpacingChanged()
    {
        UIRectTransformUtility.SetLocalPositionZ(base.transform, 0.525f * fretboardStrings.GetStringsSpanWidth());
    }
}
