/*
 * Draws a UI line between two RectTransforms. The line is anchored at the first end, rotated
 * toward the second, and stretched to their distance. The ends come from serialized fields or from
 * Connect.
 */
using System.Collections;
using UnityEngine;

public class ConnectorLine : MonoBehaviour {
    [SerializeField]
    private RectTransform end1;
    [SerializeField]
    private RectTransform end2;

    private RectTransform rectTransform;

    private void Awake() {
        rectTransform = transform as RectTransform;
        if (end1 != null && end2 != null) {
            // Only starts when both ends were assigned in the inspector; otherwise Connect starts
            // the update.
            StartCoroutine(DelayedUpdate());
        }
    }

    public void Connect(GameObject end1, GameObject end2) {
        this.end1 = end1.transform as RectTransform;
        this.end2 = end2.transform as RectTransform;
        StartCoroutine(DelayedUpdate());
    }

    private IEnumerator DelayedUpdate() {
        // Positions are read two frames later rather than at the moment of connection.
        yield return null;
        yield return null;
        UpdateLine();
    }

    private void UpdateLine() {
        rectTransform.position = end1.position;

        Vector3 diff = end2.position - end1.position;
        // Vector3.Angle only returns 0 to 180, so a leftward diff is mirrored. For example, end2
        // to the left gives 90, which becomes 270.
        float angle = Vector3.Angle(diff, Vector3.down);
        if (diff.x < 0) {
            angle = 360 - angle;
        }
        rectTransform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));

        // The offset is converted into the line's rotated local space, so its magnitude is the
        // length along the line.
        Vector3 localOffset = rectTransform.InverseTransformVector(diff);

        rectTransform.SetSizeDeltaY(localOffset.magnitude);
    }
}
