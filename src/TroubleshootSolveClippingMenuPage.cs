/// <summary>
/// Chooses which clipping fixes to show for the current instrument, input type and platform.
/// Populate runs the base Populate first, hides all five fix objects, and then enables a subset.
/// Voice goes to UpdateVoiceItems. Acoustic and electric input each have separate desktop and
/// mobile rules. Electric input also fills the knob label and text with the instrument's name.
/// </summary>
public class TroubleshootSolveClippingMenuPage : TroubleshootSolveMenuPage
{
	public UnityEngine.GameObject PlayingLoud;

	public UnityEngine.GameObject HighInput;

	public UnityEngine.GameObject AdjustSynthVolume;

	public UnityEngine.GameObject AdjustGuitarVolume;

	public UnityEngine.GameObject HighInputGuitarAdapter;

	public UnityEngine.UI.Text AdjustGuitarKnobsText;

	public UnityEngine.UI.Text AdjustGuitarKnobsLabel;

	/// <summary>
	/// Resets every row so a repeated Populate shows only the fixes for the current state.
	/// </summary>
	private void CanvasInitialize()
	{
		PlayingLoud.SetActive(false);
		HighInput.SetActive(false);
		AdjustSynthVolume.SetActive(false);
		AdjustGuitarVolume.SetActive(false);
		HighInputGuitarAdapter.SetActive(false);
	}

	private bool IsStringInstrument()
	{
		// Guitar, Bass and Uke count as string instruments. Piano is checked separately, and other
		// instruments match no rule.
		return base.Instrument == Instrument.Guitar || base.Instrument == Instrument.Bass || base.Instrument == Instrument.Uke;
	}

	protected override void Populate()
	{
		base.Populate();
		CanvasInitialize();
		if (base.IsVoice)
		{
			UpdateVoiceItems();
			// Returning here keeps voice out of the acoustic and electric rules below.
			return;
		}
		if (InstrumentType == InstrumentInputType.Acoustic)
		{
			// On desktop, acoustic string instruments and piano both show PlayingLoud and
			// HighInput.
			if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
			{
				if (IsStringInstrument())
				{
					PlayingLoud.SetActive(true);
					HighInput.SetActive(true);
				}
				else if (base.Instrument == Instrument.Piano)
				{
					PlayingLoud.SetActive(true);
					HighInput.SetActive(true);
				}
			}
			else if (PlatformDefines.Mobile)
			{
				// On mobile, acoustic input shows only PlayingLoud.
				if (IsStringInstrument())
				{
					PlayingLoud.SetActive(true);
				}
				if (base.Instrument == Instrument.Piano)
				{
					PlayingLoud.SetActive(true);
				}
			}
		}
		// MIDI and acoustic input stop here, so the knob texts keep whatever they already held.
		if (InstrumentType != InstrumentInputType.Electric)
		{
			return;
		}
		// The enum name is inserted directly; for example, Bass gives "Adjust Bass\nvolume".
		string text = "Adjust " + base.Instrument + "\nvolume";
		string text2 = "The volume knob of your\n Electric " + base.Instrument + " might be turned too loud. Turn it slighthly lower.";
		if (PlatformDefines.StandaloneOSX || PlatformDefines.StandaloneWin || PlatformDefines.StandaloneLinux)
		{
			if (IsStringInstrument())
			{
				HighInput.SetActive(true);
				AdjustGuitarVolume.SetActive(true);
			}
			if (base.Instrument == Instrument.Piano)
			{
				HighInput.SetActive(true);
				AdjustSynthVolume.SetActive(true);
			}
		}
		else if (PlatformDefines.Mobile)
		{
			// Mobile electric string instruments get the adapter row instead of HighInput.
			if (IsStringInstrument())
			{
				AdjustGuitarVolume.SetActive(true);
				HighInputGuitarAdapter.SetActive(true);
			}
			if (base.Instrument == Instrument.Piano)
			{
				AdjustSynthVolume.SetActive(true);
			}
		}
		// Set for every electric instrument, including piano, whose AdjustGuitarVolume row stays
		// hidden.
		AdjustGuitarKnobsLabel.text = text;
		AdjustGuitarKnobsText.text = text2;
	}

	private void UpdateVoiceItems()
	{
		// Only desktop macOS and mobile have voice rules. On other platforms, and for MIDI input,
		// every row stays hidden.
		if (PlatformDefines.StandaloneOSX)
		{
			switch (InstrumentType)
			{
			case InstrumentInputType.Acoustic:
				PlayingLoud.SetActive(true);
				HighInput.SetActive(true);
				break;
			case InstrumentInputType.Electric:
				// Electric voice reuses the guitar knob row, with microphone wording.
				string text = "Adjust microphone\nvolume";
				string text2 = "The volume knob of your\n microphone might be turned too loud. Turn it slighthly lower.";
				AdjustGuitarKnobsLabel.text = text;
				AdjustGuitarKnobsText.text = text2;
				PlayingLoud.SetActive(true);
				HighInput.SetActive(true);
				AdjustGuitarVolume.SetActive(true);
				break;
			}
		}
		else if (PlatformDefines.Mobile)
		{
			switch (InstrumentType)
			{
			case InstrumentInputType.Acoustic:
				PlayingLoud.SetActive(true);
				break;
			case InstrumentInputType.Electric:
				PlayingLoud.SetActive(true);
				break;
			}
		}
	}
}
