/*
 * Animates a burst of confetti images from one point. ShowParticles resets the shared state,
 * randomizes each particle's sprite, colour and speed, and activates the object. Update then
 * drifts the particles upward while gravity falls, shrinks them once gravity reaches zero, and
 * hides the object once gravity drops below the limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfettiParticlesEffect : MonoBehaviour
{
	[SerializeField]
	private Vector3 targetScale = new Vector3(0.3f, 0.3f, 0.3f);

	[SerializeField]
	private RectTransform[] particles;

	[SerializeField]
	private Sprite[] sprites;

	[SerializeField]
	private Color[] colors;

	[SerializeField]
	private float speed = 8f;

	[SerializeField]
	private float gravity = 0.7f;

	[SerializeField]
	private float gravityLimit = -4f;

	[SerializeField]
	private float xDirection = -0.25f;

	[SerializeField]
	private float xDirectionIncrement = 0.1f;

	[SerializeField]
	private float noiseInfluence = 0.7f;

	[SerializeField]
	private RectTransform rectTransform;

	private Vector3 currentTargetScale;

	private float[] speedFactors;

	private bool growing = true;

	public void ShowParticles(Vector3 position, Color? color = null)
	{
		speedFactors = new float[particles.Length];
		rectTransform.position = position;
		growing = true;
		// This restores the starting upward push for every burst, overriding the serialized value.
		// Update lowers it by one per second: from 0.7 it reaches zero after 0.7 seconds, and with
		// the default limit of -4 it passes the limit after about 4.7 seconds.
		gravity = 0.7f;
		currentTargetScale = targetScale;
		for (int i = 0; i < particles.Length; i++)
		{
			speedFactors[i] = Random.Range(1f, 2.5f);
			particles[i].localPosition = new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-2f, 2f), 0f);
			Image component = particles[i].GetComponent<Image>();
			component.sprite = sprites[Random.Range(0, sprites.Length)];
			if (color.HasValue)
			{
				component.color = color.Value;
			}
			else
			{
				component.color = colors[Random.Range(0, colors.Length)];
			}
			float time = Random.Range(0.1f, 0.3f);
			ConfettiParticleTweens.ScaleIn(particles[i], time);
			ConfettiParticleTweens.Spin(particles[i], time);
		}
		base.gameObject.SetActive(value: true);
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		for (int i = 0; i < particles.Length; i++)
		{
			// With the defaults, particle 0 drifts at -0.25 and particle 5 at 0.25, which fans the
			// burst sideways.
			float direction = xDirection + xDirectionIncrement * (float)i;
			float distance = deltaTime * speed * speedFactors[i];
			float noise = Mathf.PerlinNoise(direction, distance) * noiseInfluence;
			// Noise both bends the direction and lengthens the step, so the motion wobbles from
			// frame to frame.
			particles[i].Translate(new Vector3(direction + noise, gravity, 0f) * (distance + noise));
			particles[i].localScale = Vector3.MoveTowards(particles[i].localScale, currentTargetScale, deltaTime * 1.5f);
		}
		// Shrinking starts once the particles stop rising. Hiding is checked only after growing
		// has turned off.
		if (growing && gravity <= 0f)
		{
			currentTargetScale = Vector3.zero;
			growing = false;
		}
		else if (!growing && gravity < gravityLimit)
		{
			base.gameObject.SetActive(value: false);
		}
		gravity -= deltaTime;
	}
}
