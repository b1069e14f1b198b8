/*
 * Keeps this object's local Z at 0.525 times the string span width, recomputed whenever the
 * strings report a spacing change; a span of 2 gives a Z of 1.05.
 */
using UnityEngine;

public class FretboardBackPositioner : MonoBehaviour
{
	private const float BackOffsetProportion = 0.525f;

	public GtrStringObjects fretboardStrings;

	private void Awake()
	{
		if (fretboardStrings != null)
		{
			fretboardStrings.OnStringSpacingChanged += HandleOnStringSpacingChanged;
		}
	}

	private void OnDestroy()
	{
		if (fretboardStrings != null)
		{
			fretboardStrings.OnStringSpacingChanged -= HandleOnStringSpacingChanged;
		}
	}

	private void HandleOnStringSpacingChanged()
	{
		UIRectTransformUtility.SetLocalPositionZ(transform, BackOffsetProportion * fretboardStrings.GetStringsSpanWidth());
	}
}
