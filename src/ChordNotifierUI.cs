/*
 * Menu page that shows a chord reminder. Show creates the single page instance, opens it and
 * activates the reminder; Hide closes it if it exists and stops the reminder listening to
 * evaluation.
 */
using UnityEngine;
using Zenject;

public class ChordNotifierUI : MenuPage<ChordNotifierUI>
{
	public ChordReminder ChordReminder;

	/// <summary>
	/// Show chord notifier UI
	/// </summary>
	public static void Show()
	{
		CreateInstance ();
		Instance.Open ();
	}

	/// <summary>
	/// Hide chord notifier UI
	/// </summary>
	public static void Hide()
	{
		if (Instance == null) {
			return;
		}
		Instance.Close ();
	}

	protected override void Open ()
	{
		base.Open ();
		ChordReminder.gameObject.SetActive (true);
	}

	protected override void Close ()
	{
		base.Close ();
		ChordReminder.StopListeningToEvaluation ();
	}

	private void Update ()
	{
		bool isUkulele = ProfileManager.CurrentInstrument == Instrument.Ukulele;
		// While the reminder is inactive outside practice mode on a non-ukulele instrument, its
		// scale is preset to 0.75 for gameplay games and full size otherwise.
		if (!ChordReminder.gameObject.activeSelf && !SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode && !isUkulele) {
			ChordReminder.transform.localScale = MiniGameMain.GameplayGame
				? new Vector3 (0.75f, 0.75f, 0.75f)
				: Vector3.one;
		}
	}
}
