/*
 * Troubleshooting check mark driven by MIDI events from MidiInputFeeder: the first note after a
 * reset turns it green and tells the attached menu the problem is resolved, and pressing and
 * releasing notes play grow and diminish animations. The subscription made in Awake is removed in
 * OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MidiCheckmark : MonoBehaviour
{
    private const string midiCheckMarkWiggle = "MidiCheckMarkWiggle";
    private const string midiCheckMarkGrow = "MidiCheckMarkGrow";
    private const string midiCheckMarkDiminish = "MidiCheckMarkDiminish";

    public GameObject GrayCheckMark;
    public GameObject GreenCheckMark;
    public GameObject BackgroundCircle;
    public TroubleshootClippingMenu clippingMenu;
    public TroubleshootInputMenu troubleshootMenu;
    public GameObject checkMark;
    public GameObject playNoteOrChordLabel;

    private List<byte> midiNotes;
    public Animation checkMarkAnimations;
    private bool notesPlayed;

    void Awake()
    {
        ResetCheckMark();

        if (MidiInputFeeder.Instance != null)
            MidiInputFeeder.Instance.NewMidiEvent += HandleMidiEvent;
    }

    void OnDestroy()
    {
        if (MidiInputFeeder.Instance != null)
            MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
    }

    public void ResetCheckMark()
    {
        notesPlayed = false;
        // A fresh list forgets any notes still held, so the next event for any note counts as a
        // press.
        midiNotes = new List<byte>();

        playNoteOrChordLabel.gameObject.SetActive(true);
        GreenCheckMark.SetActive(false);
        GrayCheckMark.SetActive(true);
        BackgroundCircle.SetActive(true);

        checkMarkAnimations.Play(midiCheckMarkWiggle);
    }
    void HandleMidiEvent(NativeMidiEvent _midiEvent)
    {
        if (!gameObject.activeSelf)
            return;

        // An event for a note already in the list is taken as its release, and any other event as
        // a press.
        if (midiNotes.Contains(_midiEvent.MidiNote))
            midiNotes.Remove(_midiEvent.MidiNote);
        else
        {
            if (!notesPlayed)
            {
                GreenCheckMark.SetActive(true);
                GrayCheckMark.SetActive(false);
                playNoteOrChordLabel.SetActive(false);
                notesPlayed = true;

                if (troubleshootMenu != null)
                    troubleshootMenu.ProblemResolved();
                else if (clippingMenu != null)
                    clippingMenu.ProblemResolved();
            }

            // Grow plays only on a press while nothing is held, e.g. pressing 60 then 64 grows
            // once.
            if (midiNotes.Count == 0)
                checkMarkAnimations.Play(midiCheckMarkGrow);

            midiNotes.Add(_midiEvent.MidiNote);
        }

        // Reached after the last release, e.g. releasing 60 and 64 diminishes once, and only after
        // a first press since the reset.
        if (midiNotes.Count == 0 && notesPlayed)
        {
            BackgroundCircle.SetActive(false);
            checkMarkAnimations.Play(midiCheckMarkDiminish);
        }
    }
}
