/*
 * Animates one emitted image from Initialize until it calls the finished callback. It always
 * spins, and it either drifts at a fixed velocity while fading in and out or, in fill-box mode,
 * stays put and pulses its alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SpaceEmitterImage : MonoBehaviour
{
	private Image image;

    public Vector3 MovePerSecond { get; private set; }
    public float RotationPerSecond { get; private set; }
    public float InverseLifeTime { get; private set; }

    private Action<SpaceEmitterImage> finishedCallback;

    private float t;
    private bool fillBox;
    private bool hasLooped;

    private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Initialize(Vector3 startLocalPosition, 
                           float startZRotation, 
                           float rotationPerSecond, 
                           Vector3 startLocalScale, 
                           Vector3 movePerSecond, 
                           float lifeTime, 
                           bool fillBox,
                           Action<SpaceEmitterImage> finishedCallback)
	{
        // Every field is reset because pooled instances are reused. Alpha starts at 0, and
        // fill-box images ignore the passed rate and use 0.2.
        this.hasLooped = false;
		this.RotationPerSecond = rotationPerSecond;
		this.MovePerSecond = movePerSecond;
		this.finishedCallback = finishedCallback;
        this.fillBox = fillBox;
		gameObject.transform.localRotation = Quaternion.Euler(0, 0, startZRotation);
		gameObject.transform.localScale = startLocalScale;
		gameObject.transform.localPosition = startLocalPosition;
        this.t = 0;
        image.SetAlpha(0);
        InverseLifeTime = fillBox ? 0.2f : lifeTime;
    }

    private void Update()
	{
		gameObject.transform.localRotation *= Quaternion.Euler(0, 0, RotationPerSecond * Time.deltaTime);
        // In fill-box mode alpha equals t, which climbs at 0.2 per second until it reaches 0.4
        // (about 2 seconds), then falls at the same rate. hasLooped keeps it falling, and the
        // callback fires once t drops below 0.
        if (fillBox)
        {
            image.SetAlpha(t);

            if (t < 0.4f && hasLooped == false)
            {
                t += Time.deltaTime * InverseLifeTime;
            }
            else
            {
                hasLooped = true;
                t -= Time.deltaTime * InverseLifeTime;
            }

            if (t < 0)
            {
                finishedCallback(this);
            }
        }
        else
        {
            gameObject.transform.localPosition += MovePerSecond * Time.deltaTime;

            // Alpha reaches 1 at t = 0.25 and then falls along (1 - t) * 1.33 to 0 at t = 1. With
            // a rate of 0.5 the image lasts 2 seconds.
            if (t < 0.25f)
            {
                image.SetAlpha(t * 4);
            }
            else
            {
                image.SetAlpha((1 - t) * 1.33f);
            }

            t += Time.deltaTime * InverseLifeTime;

            if (t >= 1)
            {
                finishedCallback(this);
            }
        }
	}
}
