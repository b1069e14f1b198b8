/*
 * Keeps this object's x rotation equal to the gameplay camera tilt plus a fixed offset. The angle
 * is applied once at Start, then again on every tilt-change event until the object is destroyed.
 */
using UnityEngine;

public class TransformBillboardTilter : MonoBehaviour
{
	[SerializeField] private MGP3DCameraRotator cameraTilter;
	[SerializeField] private float tiltAngleOffset;

	private void Start()
	{
		HandleOnMainGameplayCameraTiltChanged(cameraTilter.TiltAngleDegrees);
		cameraTilter.OnMainGameplayCameraTiltChanged += HandleOnMainGameplayCameraTiltChanged;
	}

	private void OnDestroy()
	{
		cameraTilter.OnMainGameplayCameraTiltChanged -= HandleOnMainGameplayCameraTiltChanged;
	}

	private void HandleOnMainGameplayCameraTiltChanged(float angle)
	{
		transform.localEulerAngles = new Vector3(angle + tiltAngleOffset, 0, 0);
	}
}
