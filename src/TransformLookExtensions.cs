using UnityEngine;

/// <summary>
/// Places flat objects (texts, shadows) that face down the Z axis: no rotation, and an offset
/// along the X axis of the parent.
/// </summary>
public static class TransformLookExtensions
{
    public static void LookDownAlongZAxisAndShiftXAxisBy(this Transform transform, float shift)
    {
        transform.localRotation = Quaternion.identity;
        var position = transform.localPosition;
        position.x = shift;
        transform.localPosition = position;
    }
}
