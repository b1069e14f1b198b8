/*
 * Lights a MIDI badge green while any MIDI note is held, and grey otherwise or while paused.
 * Incoming events toggle notes in a set. Value is 1 while notes are held, and TimeSinceLastInput
 * stays 0 until the last release.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MidiIndicator : MonoBehaviour, IEvaluatorMeter
{
	public Image ImageBox;
	public Text DotText;
	public Text MidiText;

	public bool Paused
	{
		get {
			return paused;
		}
		set {
			paused = value;
			// Unpausing does not recolour; the badge turns green again on the next change.
			if (paused)
			{
				UpdateColors();
			}
		}
	}
	public float Value
	{
		get {
			return midiNotes.Count == 0 ? 0 : 1;
		}
	}
	public float TimeSinceLastInput {
		get {
			return (midiNotes.Count > 0 ? 0 : (Time.realtimeSinceStartup - lastInputTime));
		}
	}

	bool paused;
	float lastInputTime;
	readonly List<byte> midiNotes = new List<byte>();
	
	void Awake()
	{
		if (MidiInputFeeder.Instance != null)
		{
			MidiInputFeeder.Instance.MidiEvent.Subscribe(HandleMidiEvent).AddTo(this);
		}
	}

	void OnEnable()
	{
		ImageBox.color = ColorPack.Grey5;
		DotText.color = ColorPack.Grey5;
		MidiText.color = ColorPack.Grey5;
	}

	void HandleMidiEvent(NativeMidiEvent midiEvent)
	{
		bool hasChanged;
				
		if (!midiNotes.Contains(midiEvent.MidiNote))
		{
			// Colours are redrawn only when the set goes from empty to non-empty, or back to
			// empty.
			hasChanged = midiNotes.Count == 0;
			midiNotes.Add(midiEvent.MidiNote);
		}
		else
		{
			midiNotes.Remove(midiEvent.MidiNote);
			hasChanged = midiNotes.Count == 0;
		}

		lastInputTime = Time.realtimeSinceStartup;

		if (hasChanged)
		{
			UpdateColors();
		}
	}

	void UpdateColors()
	{
		Color color = midiNotes.Count == 0 || paused ? ColorPack.Grey5 : ColorPack.Green;
		// CrossFadeColor tints the canvas renderer, which multiplies with the graphic colour, so
		// the base colours are reset to white for the faded tint to show exactly.
		DotText.color = Color.white;
		ImageBox.color = Color.white;
		MidiText.color = Color.white;
		DotText.CrossFadeColor(color, 0.1f, false, false);
		ImageBox.CrossFadeColor(color, 0.1f, false, false);
		MidiText.CrossFadeColor(color, 0.1f, false, false);
	}
}
