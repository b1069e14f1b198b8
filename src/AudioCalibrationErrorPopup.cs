using System;
using UnityEngine;
using Zenject;

public class AudioCalibrationErrorPopup : AnimatedMenuPage<AudioCalibrationErrorPopup>
{
	private Action onClose;
	private Action onForceContinue;

	/// <summary>
	/// Shows this menu page with callbacks for continuing, and forcing to continue
	/// </summary>
	/// <param name="onClose"></param>
	/// <param name="onForceContinue"></param>
	public static void Show(Action onClose = null, Action onForceContinue = null)
	{
		CreateInstance();
		Instance.Open();
		// Callbacks are set after Open; a null callback is skipped.
		Instance.onClose = onClose;
		Instance.onForceContinue = onForceContinue;
	}

	protected override void Close()
	{
		base.Close();
		// Only a normal close runs onClose; ForceContinue bypasses this override, so onClose never
		// fires with onForceContinue.
		if (onClose != null) onClose();
	}

	public void ForceContinue()
	{
		LatencyMeasurement.Suppress = true;
		base.Close();
		if (onForceContinue != null) onForceContinue();
	}
}
