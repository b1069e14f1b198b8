/*
 * Confirms MIDI input on a troubleshooting screen. The first note turns the gray check green,
 * hides the prompt, and reports the problem resolved to the troubleshoot menu, or to the clipping
 * menu when only that is set. After that, held notes grow the checkmark, and releasing them all
 * shrinks it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;

public class MidiCheckmark : MonoBehaviour
{
	public GameObject GrayCheckMark;
	public GameObject GreenCheckMark;
	public GameObject BackgroundCircle;
	public TroubleshootClippingMenu clippingMenu;
	public TroubleshootInputMenu troubleshootMenu;
	public GameObject checkMark;
	public GameObject playNoteOrChordLabel;

	List<byte> midiNotes;
	public Animation checkMarkAnimations;
	bool notesPlayed;
	const string midiCheckMarkWiggle = "MidiCheckMarkWiggle";
	const string midiCheckMarkGrow = "MidiCheckMarkGrow";
	const string midiCheckMarkDiminish = "MidiCheckMarkDiminish";

	void Awake() {
		ResetCheckMark();
		if (MidiInputFeeder.Instance != null)
		{
			MidiInputFeeder.Instance.MidiEvent.Subscribe(HandleMidiEvent).AddTo(this);
		}
	}

	public void ResetCheckMark()
	{
		notesPlayed = false;
		midiNotes = new List<byte>();
		playNoteOrChordLabel.gameObject.SetActive(true);
		GreenCheckMark.SetActive(false);
		GrayCheckMark.SetActive(true);
		BackgroundCircle.SetActive(true);
		checkMarkAnimations.Play(midiCheckMarkWiggle);
	}

	void HandleMidiEvent(NativeMidiEvent midiEvent)
	{
		// Don't listen for midi events when menu is not active
		if (!gameObject.activeSelf)
		{
			return;
		}

		// Each event toggles its note: an unseen note counts as pressed and a seen one as
		// released.
		if (!midiNotes.Contains(midiEvent.MidiNote))
		{
			if (!notesPlayed)
			{
				GreenCheckMark.SetActive(true);
				GrayCheckMark.SetActive(false);
				playNoteOrChordLabel.SetActive(false);
				notesPlayed = true;
				if (troubleshootMenu != null)
				{
					troubleshootMenu.ProblemResolved();
				} else if(clippingMenu != null)
				{
					clippingMenu.ProblemResolved();
				}
			}
			// Grow plays only when the first note of a chord goes down into an empty set.
			if (midiNotes.Count == 0)
			{
				checkMarkAnimations.Play(midiCheckMarkGrow);
			}
			midiNotes.Add(midiEvent.MidiNote);
		}
		else
		{
			midiNotes.Remove(midiEvent.MidiNote);
		}

		if (midiNotes.Count == 0 && notesPlayed)
		{
			BackgroundCircle.SetActive(false);
			checkMarkAnimations.Play(midiCheckMarkDiminish);
		}
	}
}
