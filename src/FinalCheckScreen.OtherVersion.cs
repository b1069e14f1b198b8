using UnityEngine;

/// <summary>
/// Handles the layout logic of the final check screen.
/// 
/// Works for both <see cref="TroubleshootType.InputTroubleshoot"/> and <see cref="TroubleshootType.ClippingTroubleshoot"/>.
/// </summary>
public class FinalCheckScreen : TroubleshootCanvasUpdater<FinalCheckScreen>
{
	public GameObject VolumeCheckMark;
	public GameObject MidiCheckMark;
	
	InstrumentType instrumentType;
	
	void Update()
	{
		// Don't go forward if updating is not needed
		if (!shouldUpdateCanvas) { return; }

		UpdateMenuType();

		// Get instrument type based on which troubleshooter we are in
		instrumentType = (menuType == TroubleshootType.InputTroubleshoot) ? troubleshootInput.instrumentType :
			troubleshootClipping.instrumentType;

		// Update the current canvas
		UpdateFinalCheckScreenCanvas();
	}

	/// <summary>
	/// Updates the final check screen layout.
	/// </summary>
	void UpdateFinalCheckScreenCanvas()
	{
		shouldUpdateCanvas = false;
		// MIDI shows the MIDI check mark and every other type shows the volume one. Exactly one is
		// active.
		if (instrumentType == InstrumentType.MIDI)
		{
			MidiCheckMark.gameObject.SetActive(true);
			VolumeCheckMark.gameObject.SetActive(false);
		}
		else
		{
			MidiCheckMark.gameObject.SetActive(false);
			VolumeCheckMark.gameObject.SetActive(true);
		}
	}
}
