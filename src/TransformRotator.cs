using UnityEngine;

/// <summary>
/// Rotates a game object by a fixed amount every frame.
/// </summary>
public class TransformRotator : MonoBehaviour
{
    /// <summary>
    /// Rotation in euler angles, applied once per frame.
    /// </summary>
    public Vector3 RotationPerSecond;

    /// <summary>
    /// Rotates the object each frame.
    /// </summary>
    private void Update()
    {
        // Multiplying on the right rotates around the object's local axes. The full amount is
        // applied every frame, with no scaling by frame time.
        this.gameObject.transform.rotation *= Quaternion.Euler(RotationPerSecond);
    }
}
