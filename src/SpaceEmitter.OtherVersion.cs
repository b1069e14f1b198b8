/*
 * Spawns pooled images that fly outward from the centre in random directions or, without
 * Centrifugal, straight up from random x positions across the rect at y 0. A spawn is tried once
 * more than SpawnFrequency seconds of real time pass since the last one. If the pool yields
 * nothing, that attempt is skipped. Each image reports back through Finished, which returns it to
 * the pool and deactivates it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SpaceEmitter : MonoBehaviour
{
	[Range(0, 100)]
	public int Count = 20;
	[Range(0f, 1f)]
	public float SpawnFrequency = 0.15f;
	[Range(0, 250)]
	public int Speed = 100;
	public bool Rotating = true;
	public bool Centrifugal = true;

	public SpaceEmitterImage[] ImagePrefabs;

	private float lastSpawn;

	private ObjectPool<SpaceEmitterImage> imagePool;

	private RectTransform rectTransform;

	private void Start()
	{
		imagePool = new ObjectPool<SpaceEmitterImage>(GetRandomImage, 0, Count);
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		float time = Time.realtimeSinceStartup;
		if (lastSpawn + SpawnFrequency < time)
		{
			SpaceEmitterImage image = imagePool.Get();

			if (image != null)
			{
				image.gameObject.SetActive(true);

				Vector3 position = Centrifugal ? Vector3.zero : new Vector3(UnityEngine.Random.Range(rectTransform.rect.xMin, rectTransform.rect.xMax), 0, 0);

				// The integer Range excludes its maximum, so speed falls between Speed and
				// 4×Speed−1. The lifetime is 600/speed seconds: speed 300 gives an inverse of 0.5,
				// which means 2 seconds, so faster images vanish sooner.
				int speed = UnityEngine.Random.Range(Speed, Speed * 4);
				Vector3 movePerSecond = Centrifugal ? Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360)) * Vector3.up * speed : Vector3.up * speed;

				float s = UnityEngine.Random.Range(0.4f, 1.0f);
				Vector3 scale = new Vector3(s, s, s);

				float rotation = Rotating ? UnityEngine.Random.Range(0, 360) : 0;
				// Integer division: Speed 100 gives spin rates from 10 to 99 degrees per second.
				float rotationPerSecond = Rotating ? UnityEngine.Random.Range(Speed / 10, Speed) : 0;

				image.Initialize(position, rotation, rotationPerSecond, scale, movePerSecond, speed / 600.0f, Finished);
			}

			// The timer resets even when the pool returned null, limiting attempts to one per
			// interval.
			lastSpawn = time;
		}
	}

	private SpaceEmitterImage GetRandomImage()
	{
		return PrefabHelper.InstantiateAndPrepare<SpaceEmitterImage>(this, ImagePrefabs[UnityEngine.Random.Range(0, ImagePrefabs.Length)]);
	}

	private void Finished(SpaceEmitterImage image)
	{
		imagePool.Return(image);
		image.gameObject.SetActive(false);
	}
}
