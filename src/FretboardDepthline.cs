using UnityEngine;

/// <summary>
/// The depth line of the fretboard view: how far in front of the gameplay camera an object sits. An
/// object parented to the camera rotator (such as the webcam viewer) is moved to a new depth by
/// setting its local z; x and y stay as they are.
/// </summary>
public static class FretboardDepthline
{
    public static void SetNewPosition(Transform target, float localZ)
    {
        Vector3 position = target.localPosition;
        position.z = localZ;
        target.localPosition = position;
    }
}
