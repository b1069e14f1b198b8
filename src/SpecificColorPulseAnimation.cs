/*
 * Pulses a Graphic's alpha by moving a phase back and forth between 0 and 1 at TransitionSpeed per
 * second, and keeps the initial RGB.
 */
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class SpecificColorPulseAnimation : MonoBehaviour
{
	public Color InitialColor = new Color(1, 1, 1, 0.25f);
	public Color TargetColor = Color.white;
	public float TransitionSpeed = 1;

	public float InitialStatus = 0;

	private float t = 0;
	private bool startAnimation = false;
	private bool reverse = false;

	private Graphic graphic;

	// Use this for initialization
	void Start ()
	{
		graphic = GetComponent<Graphic>();

		graphic.color = InitialColor;

		t = InitialStatus;
	}

	// Update is called once per frame
	void Update ()
	{
		t += Time.deltaTime * (reverse ? -TransitionSpeed : TransitionSpeed);

		// Reaching either end reverses the direction and clamps the phase, so it bounces between 0
		// and 1; at speed 1 a full cycle takes about two seconds.
		if (t <= 0 || t >= 1)
        {
			reverse = !reverse;
			t = Mathf.Clamp(t, 0, 1);
		}
		
		graphic.color = new Color(InitialColor.r, InitialColor.g, InitialColor.b, Interpolation.Hermite(InitialColor.a, -TargetColor.a / 4, TargetColor.a, TargetColor.a, t));
	}
}
