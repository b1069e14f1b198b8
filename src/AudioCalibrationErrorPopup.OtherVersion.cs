/*
 * A popup that stores two optional callbacks after it opens. A normal close runs onClose, while
 * ForceContinue sets LatencyMeasurement.Suppress and runs onForceContinue instead.
 */
using System;
using UnityEngine;

public class AudioCalibrationErrorPopup : AnimatedMenuPage<AudioCalibrationErrorPopup>
{
	Action onClose, onForceContinue;

	public static void Show(Action onClose = null, Action onForceContinue = null)
	{
		var page = CreateInstance();
		page.Open();
		page.onClose = onClose;
		page.onForceContinue = onForceContinue;
	}

	protected override void Close()
	{
		base.Close();
		if (onClose != null)
		{
			onClose();
		}
	}

	public void ForceContinue()
	{
		LatencyMeasurement.Suppress = true;
		// This calls base.Close rather than the override, so onClose never runs on the
		// force-continue path.
		base.Close();
		if (onForceContinue != null)
		{
			onForceContinue();
		}
	}
}
