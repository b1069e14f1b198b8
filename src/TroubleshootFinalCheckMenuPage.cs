/*
 * Sets up the final check page once, when it starts. It fills the prompt label with a
 * per-instrument request to play, taking the instrument from ProfileManager. It then shows one of
 * two check marks, depending on the input type chosen in the shared TroubleshootCommon.
 */
using Zenject;

public class TroubleshootFinalCheckMenuPage : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject volumeCheckMark;

	[UnityEngine.SerializeField]
	private UnityEngine.GameObject midiCheckMark;

	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text playChordOrNoteLabel;

	[UnityEngine.SerializeField]
	private TroubleshootCommon troubleshootCommon;

	private ProfileManager profileManager;

	[Inject]
	private void InjectDependencies(ProfileManager profileManager)
	{
		this.profileManager = profileManager;
	}

	/// <summary>
	/// Runs only in Start, so later changes to the instrument or input type do not update the page.
	/// It needs troubleshootCommon assigned and ProfileManager injected.
	/// </summary>
	private void Start()
	{
		string text = null;
		Instrument currentInstrument = profileManager.CurrentInstrument;
		switch (currentInstrument)
		{
		case Instrument.Guitar:
			text = "Strum your guitar to see if we can hear you.";
			break;
		case Instrument.Bass:
			text = "Strum your bass to see if we can hear you.";
			break;
		case Instrument.Uke:
			text = "Strum your ukelele to see if we can hear you.";
			break;
		case Instrument.Piano:
			text = "Play your piano to see if we can hear you.";
			break;
		case Instrument.Voice:
			text = "Sing a note to see if we can hear you.";
			break;
		// Any instrument not listed above gets the generic prompt.
		default:
			text = "Play your instrument to see if we can hear you.";
			break;
		}
		playChordOrNoteLabel.text = text;
		// Exactly one mark is active: MIDI input shows the MIDI mark, and every other input type
		// shows the volume mark.
		midiCheckMark.SetActive(troubleshootCommon.InstrumentType == InstrumentInputType.MIDI);
		volumeCheckMark.SetActive(troubleshootCommon.InstrumentType != InstrumentInputType.MIDI);
	}
}
