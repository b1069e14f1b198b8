/*
 * Each frame, rotates the object by the full RotationPerSecond Euler angles, without scaling by
 * frame time.
 */
using UnityEngine;

public class TransformRotator : MonoBehaviour
{
	public Vector3 RotationPerSecond;
	
	void Update ()
	{
		this.gameObject.transform.rotation *= Quaternion.Euler(RotationPerSecond);
	}
}
