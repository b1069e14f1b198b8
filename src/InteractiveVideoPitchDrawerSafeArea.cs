/*
 * Passes a side margin to the pitch drawer when the safe area is narrower than full width; for
 * example, a width of 0.9 gives 0.05.
 */
using UnityEngine;

public class InteractiveVideoPitchDrawerSafeArea : SafeAreaHandler
{
	[SerializeField]
	private InteractiveVideoPitchDrawer pitchDrawer;

	protected override void SetSafeArea(Rect _safeArea)
	{
		if (pitchDrawer == null)
			return;
		float widthRatio = _safeArea.width;
		if (widthRatio < 1.0f)
		{			
			pitchDrawer.SetSafeAreaOffset((1.0f - widthRatio) / 2.0f);
		}
	}
}
