using UnityEngine;

/// <summary>
/// An additional class to MGP3DCameraRotator to tilt an object 
/// according to the MGP3DCameraRotator's current tilting.
/// </summary>
public class TransformBillboardTilter : MonoBehaviour
{
	[SerializeField]
	private MGP3DCameraRotator cameraTilter;

	[SerializeField]
	private float tiltAngleOffset;

	void Start()
    {
        // The event only fires on changes, so the current tilt is applied once at start.
        TiltBillboard(cameraTilter.TiltAngleDegrees);
        cameraTilter.OnMainGameplayCameraTiltChanged += TiltBillboard;
    }

    void OnDestroy()
    {
		// Unsubscribes so the camera rotator does not call into a destroyed object.
		cameraTilter.OnMainGameplayCameraTiltChanged -= TiltBillboard;
    }

    private void TiltBillboard(float newAngle)
    {
        // Tilts about X only, following the camera angle plus a fixed offset.
        transform.localEulerAngles = new Vector3(newAngle + tiltAngleOffset, 0, 0);
    }
}
