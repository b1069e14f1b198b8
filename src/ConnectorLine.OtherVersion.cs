/*
 * Keeps a UI line stretched between two RectTransforms. When the ends are set or its size changes,
 * it waits two frames, moves to the first end, rotates toward the second and sets its height to
 * their distance.
 */
using UnityEngine;
using System.Collections;

public class ConnectorLine : MonoBehaviour {
    [SerializeField]
    private RectTransform end1;
    [SerializeField]
    private RectTransform end2;
    private RectTransform rectTransform;
    private bool shouldUpdate;

    private void Awake() {
        rectTransform = (RectTransform)transform;
        if (end1 != null && end2 != null) shouldUpdate = true;
    }

    private void OnEnable() {
        if (shouldUpdate) StartUpdate();
    }

    public void Connect(GameObject from, GameObject to) {
        end1 = (RectTransform)from.transform;
        end2 = (RectTransform)to.transform;
        StartUpdate();
    }

    /// <summary>
    /// Sets the flag even while inactive so OnEnable starts the update later; restarting the
    /// coroutine leaves one pending update.
    /// </summary>
    private void StartUpdate() {
        shouldUpdate = true;

        if (!isActiveAndEnabled) {
            return;
        }

        StopAllCoroutines();
        StartCoroutine(DelayedUpdate());
    }

    IEnumerator DelayedUpdate() {
        yield return null;
        yield return null;
        UpdateLine();
    }

    private void UpdateLine() {
        transform.position = end1.position;
        Vector3 vector3 = end2.position - end1.position;
        var angle = Vector3.Angle(vector3, Vector3.down);
        // Vector3.Angle returns 0 to 180, so leftward vectors are mirrored: end2 straight left
        // gives 90, then 270, which turns the down axis to point left.
        if (vector3.x < 0) angle = 360 - angle;
        transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
        // Local space makes the height match the distance in the line's own units.
        Vector3 localPos = rectTransform.InverseTransformVector(vector3);
        UIRectTransformUtility.SetSizeDeltaY(rectTransform, localPos.magnitude);
        shouldUpdate = false;
    }

    void OnRectTransformDimensionsChange() {
        if (!isActiveAndEnabled) {
            return;
        }
        StartUpdate();
    }
}
