/*
 * Pulses a Graphic's alpha with a phase t that moves back and forth between 0 and 1, while RGB
 * stays fixed at InitialColor's values.
 */
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses the graphic by varying its color's alpha value
/// </summary>
[RequireComponent(typeof(Graphic))]
public class ColorPulseAnimation : MonoBehaviour
{
	public float initialStatus;
	private float t;
	private bool startAnimation;
	private bool reverse;
	private Graphic graphic;

	private const float TransitionSpeed = 1f;
	private static readonly Color InitialColor = new Color(1f, 1f, 1f, 0.25f);
	private static readonly Color TargetColor = Color.white;

	void Start()
	{
		graphic = GetComponent<Graphic>();
		graphic.color = InitialColor;
		t = initialStatus;
	}

	void Update()
	{
		t += Time.deltaTime * (reverse ? -1f : 1f);
		// At either bound the direction flips and t is clamped, so t covers 0 to 1 in about one
		// second each way; initialStatus sets the starting phase.
		if (t <= 0f || t >= 1f)
		{
			reverse = !reverse;
			t = Mathf.Clamp(t, 0f, 1f);
		}
		graphic.color = new Color(InitialColor.r, InitialColor.g, InitialColor.b,
		Interpolation.Hermite(InitialColor.a, -TargetColor.a / 4f, TargetColor.a, TargetColor.a, t));
	}
}
