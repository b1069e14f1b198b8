/*
 * Spawns pooled sparkle images at random points inside the RectTransform's rect, or only on its
 * border when OnlyEdges is set. It spawns at most one per SpawnFrequency seconds of real time.
 * Each sparkle gets a random scale, an optional start angle and spin, and a lifetime of 2.5 to 5
 * seconds. Finished returns the sparkle to the pool and deactivates it.
 */
using System;
using UnityEngine;

public class SparkleEmitter : MonoBehaviour
{
	[Range(0, 100)]
	public int Count = 20;
	[Range(0f, 1f)]
	public float SpawnFrequency = 0.15f;
	public bool OnlyEdges;
	public bool Rotating = true;

	public SparkleEmitterImage[] ImagePrefabs;

	private float lastSpawn;

	private ObjectPool<SparkleEmitterImage> imagePool;

	private RectTransform rectTransform;

	private void Start()
	{
		imagePool = new ObjectPool<SparkleEmitterImage>(GetRandomImage, 0, Count);
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		float time = Time.realtimeSinceStartup;
		if (lastSpawn + SpawnFrequency < time)
		{
			SparkleEmitterImage image = imagePool.Get();

			if (image != null)
			{
				image.gameObject.SetActive(true);

				// Interior points scale a random value by the width and height and offset by the
				// minimum corner, giving a uniform spread.
				Vector3 position = OnlyEdges ? RandomPointOnRectPerimeter(rectTransform.rect) :
					new Vector3(rectTransform.rect.width * UnityEngine.Random.value + rectTransform.rect.xMin, rectTransform.rect.height * UnityEngine.Random.value + rectTransform.rect.yMin, 0);

				float scale = UnityEngine.Random.Range(0.5f, 1.0f);

				float rotation = Rotating ? UnityEngine.Random.Range(0, 360) : 0;
				// The integer Range gives 10 to 19 degrees per second.
				float rotationPerSecond = Rotating ? UnityEngine.Random.Range(10, 20) : 0;
				// Inverses from 0.2 to 0.4 mean lifetimes from 5 down to 2.5 seconds.
				float inverseLifeTime = UnityEngine.Random.Range(0.2f, 0.4f);

				image.Initialize(position, rotation, rotationPerSecond, scale, inverseLifeTime, Finished);
			}

			lastSpawn = time;
		}
	}

	private SparkleEmitterImage GetRandomImage()
	{
		return PrefabHelper.InstantiateAndPrepare<SparkleEmitterImage>(this, ImagePrefabs[UnityEngine.Random.Range(0, ImagePrefabs.Length)]);
	}

	private void Finished(SparkleEmitterImage image)
	{
		imagePool.Return(image);
		image.gameObject.SetActive(false);
	}

	private Vector3 RandomPointOnRectPerimeter(Rect rect)
	{
		// Draws a distance s along the perimeter and picks the yMin, xMax, yMax or xMin edge by
		// cumulative length, so each edge is hit in proportion to its length. The position along
		// the chosen edge uses a fresh random value, not s. Example: a 200×100 rect has a
		// perimeter of 600, so s=250 falls in (200, 300] and lands on the xMax edge.
		float perimeter = rect.width * 2f + rect.height * 2f;
		float x, y;
		float s = UnityEngine.Random.value * perimeter;

		if (s <= rect.width)
		{
			x = UnityEngine.Random.value * rect.width + rect.xMin;
			y = rect.yMin;
			return new Vector3(x, y);
		}
		if (s <= rect.width + rect.height)
		{
			x = rect.xMax;
			y = UnityEngine.Random.value * rect.height + rect.yMin;
			return new Vector3(x, y);
		}
		if (s <= rect.width * 2 + rect.height)
		{
			x = UnityEngine.Random.value * rect.width + rect.xMin;
			y = rect.yMax;
			return new Vector3(x, y);
		}

		x = rect.xMin;
		y = UnityEngine.Random.value * rect.height + rect.yMin;
		return new Vector3(x, y);
	}
}
