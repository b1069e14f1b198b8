/*
 * Closes the audio setup page only when the calibration check emits true, then raises
 * OnAudioSetupClosed; on false the page stays open.
 */
using System;
using UniRx;

public class AudioSetupMenuPage : SimpleMenuPage<AudioSetupMenuPage>
{
	public static event Action OnAudioSetupClosed;

	protected override void Close()
	{
		AudioCalibration.ShowIfNeedCalibrating(true).Subscribe<bool>(delegate(bool arg0)
		{
			if (arg0)
			{
				base.Close();
				if (AudioSetupMenuPage.OnAudioSetupClosed != null)
				{
					AudioSetupMenuPage.OnAudioSetupClosed();
				}
			}
		});
	}
}
