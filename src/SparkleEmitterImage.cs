/*
 * Animates one sparkle over a normalized lifetime t from 0 to 1. It grows and fades in during the
 * first quarter, shrinks and fades out during the last quarter, spins throughout, and calls the
 * callback from Initialize when t reaches 1. Initialize starts it at zero scale and alpha, so it
 * appears from nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SparkleEmitterImage : MonoBehaviour
{
	private Image image;
	private Action<SparkleEmitterImage> finishedCallback;
	private float t;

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

	public float Scale
	{
		get;
		private set;
	}

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Initialize(Vector3 position, float rotation, float rotationPerSecond, float scale, float inverseLifeTime, Action<SparkleEmitterImage> onFinished)
	{
		RotationPerSecond = rotationPerSecond;
		InverseLifeTime = inverseLifeTime;
		finishedCallback = onFinished;
		Scale = scale;

		gameObject.transform.localRotation = Quaternion.Euler(0, 0, rotation);
		gameObject.transform.localScale = Vector3.zero;
		gameObject.transform.localPosition = position;

		t = 0f;
		image.SetAlpha(0f);
	}

	private void Update()
	{
		if (t < 0.25f)
		{
			// t=0.125 gives half alpha and half of Scale.
			float fade = (t * 4f);
			image.SetAlpha(fade);
			gameObject.transform.localScale = Vector3.one * Scale * fade;
		}
		else if (t > 0.75f)
		{
			// Mirrors the fade-in: t=0.875 gives 1−0.125×4 = 0.5. Between 0.25 and 0.75, alpha and
			// scale stay as the last frame set them.
			float fade = (1f - (t - 0.75f) * 4f);
			image.SetAlpha(fade);
			gameObject.transform.localScale = Vector3.one * Scale * fade;
		}

		gameObject.transform.localRotation *= Quaternion.Euler(0, 0, RotationPerSecond * Time.deltaTime);

		// The lifetime is 1/InverseLifeTime seconds of scaled time.
		t += Time.deltaTime * InverseLifeTime;
		if (t >= 1f)
		{
			finishedCallback(this);
		}
	}
}
