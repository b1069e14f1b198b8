/*
 * Moves, spins and fades one emitted image each frame until its normalized lifetime t reaches 1,
 * then hands itself back through the callback from Initialize. Initialize sets the motion,
 * restarts t and makes the image transparent, so a pooled image can be reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SpaceEmitterImage : MonoBehaviour
{
	private Image image;
	private Action<SpaceEmitterImage> finishedCallback;

	private float t;

	public Vector3 MovePerSecond
	{
		get;
		private set;
	}

	public float RotationPerSecond
	{
		get;
		private set;
	}

	public float InverseLifeTime
	{
		get;
		private set;
	}

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Initialize(Vector3 position, float rotation, float rotationPerSecond, Vector3 scale, Vector3 movePerSecond, float inverseLifeTime, Action<SpaceEmitterImage> onFinished)
	{
		RotationPerSecond = rotationPerSecond;
		MovePerSecond = movePerSecond;
		InverseLifeTime = inverseLifeTime;
		finishedCallback = onFinished;

		gameObject.transform.localRotation = Quaternion.Euler(0, 0, rotation);
		gameObject.transform.localScale = scale;
		gameObject.transform.localPosition = position;

		t = 0f;
		image.SetAlpha(0f);
	}

	private void Update()
	{
		gameObject.transform.localPosition += MovePerSecond * Time.deltaTime;
		gameObject.transform.localRotation *= Quaternion.Euler(0, 0, RotationPerSecond * Time.deltaTime);

		// Fades in linearly over the first quarter, then fades out linearly. (1−t)×1.33 is about 1
		// at t=0.25 and reaches 0 at t=1.
		if (t < 0.25f)
		{
			image.SetAlpha(t * 4f);
		}
		else
		{
			image.SetAlpha((1.0f - t) * 1.33f);
		}

		// The lifetime is 1/InverseLifeTime seconds of scaled time: an inverse of 0.5 lasts 2
		// seconds.
		t += Time.deltaTime * InverseLifeTime;
		if (t >= 1f)
		{
			// The emitter's Finished deactivates this object, which stops further Update calls.
			finishedCallback(this);
		}
	}
}
