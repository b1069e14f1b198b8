using UnityEngine;

/// <summary>
/// Sets one axis of a transform's local position, keeping the others.
/// </summary>
public static class GtrTransformUtils
{
    public static void SetLocalX(Transform transform, float x)
    {
        var position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetLocalZ(Transform transform, float z)
    {
        var position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }
}
