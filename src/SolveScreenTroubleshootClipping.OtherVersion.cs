/*
 * Shows clipping troubleshooting hints for the instrument and input type held by clippingMenu.
 * Start caches the instrument and its lowercase name, then builds the canvas. Update polls
 * clippingMenu each frame and rebuilds only when the input type changes. UpdateCanvas first hides
 * every hint, then sets the labels and re-enables the hints that match the input type, the
 * platform family and the instrument.
 */
using UnityEngine;
using PrivarenLib;
using UnityEngine.UI;
using System;

public class SolveScreenTroubleshootClipping : MonoBehaviour
{
	public GameObject LabelInstrument;
	public GameObject LabelInstrumentType;

	public GameObject PlayingLoud;
	public GameObject HighInput;

	public GameObject AdjustSynthVolume;
	public GameObject AdjustGuitarVolume;
	public GameObject HighInputGuitarAdapter;

	public CanvasGroup Label;

	public TroubleshootClippingMenu clippingMenu;
	public Text adjustGuitarKnobsTextObject;

	private InstrumentInputType instrumentType;
	private Instrument instrument;
	private string instrumentString;

	void Start()
	{
		// The instrument is read only here, so only a later change of input type triggers a
		// rebuild.
		instrument = clippingMenu.instrument;
		instrumentString = instrument.ToString().ToLower();
		instrumentType = clippingMenu.instrumentType;
		UpdateCanvas();
	}

	void Update()
	{
		InstrumentInputType currentInstrumentType = clippingMenu.instrumentType;

		if (instrumentType != currentInstrumentType)
		{
			instrumentType = currentInstrumentType;
			UpdateCanvas();
		}
	}

	void CanvasInit()
	{
		PlayingLoud.SetActive(false);
		HighInput.SetActive(false);
		AdjustSynthVolume.SetActive(false);
		AdjustGuitarVolume.SetActive(false);
		HighInputGuitarAdapter.SetActive(false);
	}

	void UpdateCanvas()
	{
		// Hiding everything first stops hints from the previous input type from staying visible.
		CanvasInit();

		// "Keyboard" instead of MIDI keyboard
		if (instrument == Instrument.MidiKeyboard && instrumentType == InstrumentInputType.MIDI)
		{
			LabelInstrument.GetComponent<Text>().text = "keyboard";
		}
		else
		{
			LabelInstrument.GetComponent<Text>().text = instrumentString;
		}

		// Instrument Type
		LabelInstrumentType.GetComponent<Text>().text = instrumentType.ToString();

		// Label
		Label.gameObject.SetActive(true);
			
		if (instrumentType == InstrumentInputType.Acoustic)
		{
			// On desktop, acoustic ukulele, bass, classical guitar and MidiKeyboard all show
			// PlayingLoud and HighInput; on mobile they show only PlayingLoud. Other instruments
			// get no hint.
			if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
			{
				if (instrument == Instrument.Ukulele || instrument == Instrument.Bass || instrument == Instrument.ClassicalGuitar)
				{
					PlayingLoud.SetActive(true);
					HighInput.SetActive(true);
				}
				else if (instrument == Instrument.MidiKeyboard)
				{
					PlayingLoud.SetActive (true);
					HighInput.SetActive (true);
				}
			}
			else if (PlatformDefines.Mobile)
			{
				if (instrument == Instrument.Ukulele || instrument == Instrument.Bass || instrument == Instrument.ClassicalGuitar)
				{
					PlayingLoud.SetActive(true);
				}
				if (instrument == Instrument.MidiKeyboard)
				{
					PlayingLoud.SetActive (true);
				}
			}
		}
		// Electric texts use the enum name as is, so Bass gives "Adjust Bass volume". The texts
		// are written even when the guitar hint stays hidden. Other input types, such as MIDI,
		// show labels only.
		if (instrumentType == InstrumentInputType.Electric)
		{
			string adjustGuitarKnobsText = "Adjust " + instrument + " volume";
			string adjustGuitarKnobsTextToText = "The volume knob of your\n Electric " + instrument + " might be turned too loud. Turn it slighthly lower.";

			if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
			{
				if (instrument == Instrument.Ukulele || instrument == Instrument.Bass || instrument == Instrument.ClassicalGuitar)
				{
					HighInput.SetActive(true);
					AdjustGuitarVolume.SetActive(true);
				}
				if (instrument == Instrument.MidiKeyboard)
				{
					HighInput.SetActive (true);
					AdjustSynthVolume.SetActive (true);
				}
			}
			else if (PlatformDefines.Mobile)
			{
				if (instrument == Instrument.Ukulele || instrument == Instrument.Bass || instrument == Instrument.ClassicalGuitar)
				{
					AdjustGuitarVolume.SetActive(true);
					HighInputGuitarAdapter.SetActive(true);
				}
				if (instrument == Instrument.MidiKeyboard)
				{
					AdjustSynthVolume.SetActive (true);
				}
			}

			AdjustGuitarVolume.GetComponent<Text>().text = adjustGuitarKnobsText;
			adjustGuitarKnobsTextObject.text =  adjustGuitarKnobsTextToText;
		}
	}
}
