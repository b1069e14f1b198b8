/*
 * Spawns pooled sparkle images at a fixed real-time interval, placing each at a random point
 * inside its rect or, with OnlyEdges, on the rect's border. Each sparkle gets a random scale of
 * 0.5 to 1, a spin and a rate of 0.2 to 0.4 per second, so it lasts between 2.5 and 5 seconds.
 * Finished returns it to the pool and hides it.
 */
using UnityEngine;

public class SparkleEmitter : MonoBehaviour
{
    [Range(0, 100)]
	public int Count = 20;

    [Range(0, 1)]
	public float SpawnFrequency = 0.15f;

	public SparkleEmitterImage[] ImagePrefabs;

	public bool Rotating = true;

	public bool OnlyEdges;

	private float lastSpawn;

	private Pool<SparkleEmitterImage> imagePool;

	private RectTransform rectTransform;

	private void Start()
	{
		imagePool = new Pool<SparkleEmitterImage>(GetRandomImage, 0, Count);
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		float time = Time.realtimeSinceStartup;

		if (lastSpawn + SpawnFrequency < time)
		{
			SparkleEmitterImage sparkleEmitterImage = imagePool.Get();
			if (sparkleEmitterImage != null)
			{
				sparkleEmitterImage.gameObject.SetActive(true);
				Vector3 localPosition = OnlyEdges ? RandomPointOnRectPerimeter(rectTransform.rect)
                                                  : new Vector3(rectTransform.rect.width * Random.value + rectTransform.rect.xMin,
								                                rectTransform.rect.height * Random.value + rectTransform.rect.yMin);
				float scale = Random.Range(0.5f, 1f);
				float rotation = Rotating ? Random.Range(0, 360) : 0;
				// The integer Random.Range excludes the maximum, giving 10 to 19 degrees per
				// second.
				float rotationPerSecond = Rotating ? Random.Range(10, 20) : 0;
				float lifeTime = Random.Range(0.2f, 0.4f);
				sparkleEmitterImage.Initialize(localPosition, rotation, rotationPerSecond, scale, lifeTime, Finished);
			}
			lastSpawn = time;
		}
	}

	private SparkleEmitterImage GetRandomImage()
	{
        return this.InstantiateAndPrepare<SparkleEmitterImage>(ImagePrefabs[Random.Range(0, ImagePrefabs.Length)], false, null);
	}

	private void Finished(SparkleEmitterImage spaceEmitterImage)
	{
		imagePool.Return(spaceEmitterImage);
		spaceEmitterImage.gameObject.SetActive(false);
	}

	/// <summary>
	/// A random distance along the perimeter picks a side in proportion to its length, in the order
	/// yMin edge, xMax edge, yMax edge, xMin edge. The point on that side comes from a fresh random
	/// value. For a 100 by 50 rect the perimeter is 300, and a distance of 120 lands on the xMax
	/// edge since 100 &lt; 120 ≤ 150.
	/// </summary>
	private Vector3 RandomPointOnRectPerimeter(Rect rect)
	{
		float perimeter = (rect.width * 2.0f) + (rect.height * 2.0f);
		float rand = Random.value * perimeter;

		float x;
		float y;
		if (rand <= rect.width)
		{
			x = (Random.value * rect.width) + rect.xMin;
			y = rect.yMin;
		}
		else if (rand <= (rect.width + rect.height))
		{
			x = rect.xMax;
			y = (Random.value * rect.height) + rect.yMin;
		}
		else if (rand <= (rect.width * 2.0f) + rect.height)
		{
			x = (Random.value * rect.width) + rect.xMin;
			y = rect.yMax;
		}
		else
		{
			x = rect.xMin;
			y = (Random.value * rect.height) + rect.yMin;
		}

		return new Vector3(x, y);
	}
}
