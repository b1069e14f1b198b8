/*
 * Spawns pooled images from the inspector prefabs at a fixed real-time interval. Each image gets a
 * random start, scale, spin and velocity shaped by the Centrifugal, FillBox and Rotating switches.
 * Finished returns an image to the pool and hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SpaceEmitter : MonoBehaviour
{
    [Range(0, 100)]
	public int Count = 20;

    [Range(0, 1)]
	public float SpawnFrequency = 0.15f;

    [Range(0, 250)]
	public int Speed = 100;

	public SpaceEmitterImage[] ImagePrefabs;

	public bool Rotating = true;

	public bool Centrifugal = true;

	public bool FillBox;

	private float lastSpawn;

	private Pool<SpaceEmitterImage> imagePool;

	private RectTransform rectTransform;

	private void Start()
	{
		imagePool = new Pool<SpaceEmitterImage>(GetRandomImage, 0, Count);
		rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		float time = Time.realtimeSinceStartup;

		// Real time since startup is used, so spawning ignores the time scale. When the pool
		// yields null nothing appears, but the interval still restarts.
		if (lastSpawn + SpawnFrequency < time)
		{
			SpaceEmitterImage spaceEmitterImage = imagePool.Get();
			if (spaceEmitterImage != null)
			{
				spaceEmitterImage.gameObject.SetActive(true);
				// Centrifugal images start at the local origin and others at a random x on the
				// line y = 0. FillBox replaces either with a random point inside the rect.
				Vector3 localPosition = Centrifugal ? Vector3.zero : new Vector3(Random.Range(rectTransform.rect.xMin, rectTransform.rect.xMax), 0, 0);
				if (FillBox)
				{
					localPosition = new Vector3(Random.Range(rectTransform.rect.xMin, rectTransform.rect.xMax),
												Random.Range(rectTransform.rect.yMin, rectTransform.rect.yMax));
				}
                // The integer Random.Range excludes its maximum, so Speed 100 gives speeds 100 to
                // 399 and spins of 10 to 99 degrees per second. speed / 600 becomes the image's
                // progress rate, so speed 300 fades out over 2 seconds.
                int speed = Random.Range(Speed, Speed * 4);
				Vector3 movePerSecond = Centrifugal ? Quaternion.Euler(0, 0, Random.Range(0, 360)) * Vector3.up * speed : Vector3.up * speed;
				float scale = Random.Range(0.4f, 1f);
				float rotation = Rotating ? Random.Range(0, 360) : 0;
				float rotationPerSecond = Rotating ? Random.Range(Speed / 10, Speed) : 0;
				spaceEmitterImage.Initialize(localPosition, rotation, rotationPerSecond, new Vector3(scale, scale, scale), movePerSecond, speed / 600f, FillBox, Finished);
			}
			lastSpawn = time;
		}
	}

	private SpaceEmitterImage GetRandomImage()
	{
		return this.InstantiateAndPrepare<SpaceEmitterImage>(ImagePrefabs[Random.Range(0, ImagePrefabs.Length)], false, null);
	}

	private void Finished(SpaceEmitterImage spaceEmitterImage)
	{
		imagePool.Return(spaceEmitterImage);
		spaceEmitterImage.gameObject.SetActive(false);
	}
}
