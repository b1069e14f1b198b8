/*
 * Animates one sparkle from Initialize until it calls the finished callback, once t, advancing by
 * the rate each second, reaches 1. Scale starts at zero and grows with alpha over the first
 * quarter of t, keeps its last values through the middle half, then shrinks with alpha over the
 * last quarter. Rotation turns steadily throughout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SparkleEmitterImage : MonoBehaviour
{
	private Image image;

	public float RotationPerSecond { get; private set; }
	public float InverseLifeTime { get; private set; }
	public float Scale { get; private set; }

	private Action<SparkleEmitterImage> finishedCallback;
	private float t;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Initialize(Vector3 startLocalPosition, 
	                       float startZRotation, 
	                       float rotationPerSecond, 
	                       float scale,
	                       float lifeTime, 
	                       Action<SparkleEmitterImage> finishedCallback)
	{
		RotationPerSecond = rotationPerSecond;
		InverseLifeTime = lifeTime;
		this.finishedCallback = finishedCallback;
		this.Scale = scale;
		gameObject.transform.localRotation = Quaternion.Euler(0, 0, startZRotation);
		gameObject.transform.localScale = Vector3.zero;
		gameObject.transform.localPosition = startLocalPosition;
		t = 0;
		image.SetAlpha(0);
	}

	private void Update()
	{
		if (t < 0.25f)
		{
			float alpha = t * 4;
			image.SetAlpha(alpha);
			gameObject.transform.localScale = Vector3.one * Scale * alpha;
		}
		else if (t > 0.75f)
		{
			// At t = 0.75 alpha is 1 and at t = 1 it is 0; at t = 0.875 both alpha and the scale
			// factor are 0.5.
			float alpha = 1 - ((t - 0.75f) * 4);
			image.SetAlpha(alpha);
			gameObject.transform.localScale = Vector3.one * Scale * alpha;
		}

		gameObject.transform.localRotation *= Quaternion.Euler(0, 0, RotationPerSecond * Time.deltaTime);
        t += Time.deltaTime * InverseLifeTime;

        if(t >= 1) {
			finishedCallback(this);
		}
	}
}
