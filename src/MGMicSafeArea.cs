/*
 * Moves the object sideways by the safe-area left edge times 2700, zeroing y and z.
 */
using UnityEngine;

public class MGMicSafeArea : SafeAreaHandler
{
    protected override void SetSafeArea(Rect r)
    {
        transform.localPosition = new Vector3(r.xMin * 2700f, 0f);
    }
}
