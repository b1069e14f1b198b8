/*
 * Flashes a box, dot and label green when MIDI notes arrive from MidiInputFeeder, tracking held
 * notes in a list; OnEnable returns all three to gray.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class MidiIndicator : MonoBehaviour
{
	public  GameObject				VisualIndicator;
	public  GameObject				Dot;
	public  GameObject				MidiText;

	private List< byte >			midiNotes;
	private Image					box;
	private Text					dotText;
	private Text					midiText;
	private	Color					greenColor = new Color( 128f / 255f, 201f / 255f, 0f );
	private	Color					grayColor = new Color( 84f / 255f, 89f / 255f, 97f / 255f );

	void Awake()
	{
		box = VisualIndicator.GetComponent< Image >();
		dotText = Dot.GetComponent< Text >();
		midiText = MidiText.GetComponent< Text >();

		midiNotes = new List< byte >();

		if( MidiInputFeeder.Instance != null )
			MidiInputFeeder.Instance.NewMidiEvent += HandleMidiEvent;
	}

	void OnDestroy()
	{
		if( MidiInputFeeder.Instance != null )
			MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
	}

	void OnEnable()
	{
		box.color = grayColor;
		dotText.color = grayColor;
		midiText.color = grayColor;

	}

	void HandleMidiEvent(NativeMidiEvent _midiEvent)
	{
		// A note not in the list counts as a press: each element is set white, and the dot and box
		// cross-fade to green over 0.1 s.
		if (!midiNotes.Contains(_midiEvent.MidiNote))
		{
			midiNotes.Add(_midiEvent.MidiNote);

			dotText.color = Color.white;
			dotText.CrossFadeColor( greenColor, 0.10f, false, false );

			box.color = Color.white;
			box.CrossFadeColor( greenColor, 0.10f, false, false );

			midiText.color = Color.white;
		}
		else
		{
			midiNotes.Remove(_midiEvent.MidiNote);
		}

		// Once every note is released, only the dot fades back to gray; the box and label keep
		// their colors until OnEnable.
		if (midiNotes.Count == 0)
		{
			dotText.CrossFadeColor( grayColor, 0.10f, false, true );
		}
	}
}
