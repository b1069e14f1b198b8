/*
 * Wraps one Tuner as a scene singleton so other code can drive it through a single object. Zenject
 * injection builds the tuner from a microphone feeder. Injection must come before any forwarding
 * method is called, because those methods use the tuner without a null check; isTunerObjectNull
 * reports whether injection has happened yet. SetTuningNotes keeps the note names and octaves here
 * for lookup by index and passes the frequencies to the tuner.
 */
using System;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UnityEngine;
using Zenject;

public class MicrophoneHandler : SingletonBehaviour<MicrophoneHandler>
{
    Tuner tunerObject;
    String[] tuningNoteNames;
    int[] tuningNoteOctaves;    

	void Awake()
	{
		RegisterSingleton();
	}

	[Inject]
	public void Initialize(MicSignalFeeder micSignalFeeder)
	{
		// The tuner starts limited to MIDI notes 36 through 70; SetTuningMinAndMaxNote can change
		// that range.
		tunerObject = new Tuner(micSignalFeeder, minimumTuningNoteMidi : 36, maximumTuningNoteMidi : 70);
	}

	void OnDestroy()
	{
		UnregisterSingleton();
		Disposable.SafeDispose(ref tunerObject);
	}

	public void DoWithTunerState(Action<Tuner.IState> statePostProcessing)
	{
		tunerObject.UpdateFromState(statePostProcessing);
    }

    /// <summary>
    /// True until injection has created the tuner.
    /// </summary>
    public bool isTunerObjectNull()
    {
        return tunerObject == null;
    }

    /// <summary>
    /// Tuning mode: while it is on, the tuner hears the microphone (the tuner screen turns it on
    /// when it starts and off when it closes).
    /// </summary>
    public void SetTuningMode(bool active)
    {
        tunerObject.SetListening(active);
    }

    public void SetMode(int newAutomatic)
    {
        tunerObject.SetMode(newAutomatic);
    }    
    
    public String GetTuningNoteName(int index)
    {
        return tuningNoteNames[index];
    }

	public int GetTuningNoteOctave(int index)
	{
        return tuningNoteOctaves[index];
	}

    public void ResetNotePresenceAndCounters()
    {
        tunerObject.ResetNotePresenceAndCounters();
    }

    public void SetTuningNotes(float[] tuningNoteFreq, String[] tuningNote, int[] tuningNoteOctaves)
    {
        // A length mismatch is only logged; the arrays are still stored afterwards.
        if(tuningNoteFreq.Length!=tuningNote.Length || tuningNoteFreq.Length!=tuningNoteOctaves.Length)
        {
            Debug.LogError("Given tuning notes frequencies and note names lengths must match!");
        }

        tuningNoteNames = tuningNote;
		this.tuningNoteOctaves = tuningNoteOctaves;
        tunerObject.SetTuningNotes(tuningNoteFreq);
    }

    public void SetTuningMinAndMaxNote(int minNote, int maxNote)
    {
        // The range is passed together with ProfileManager's current instrument.
        tunerObject.SetMinAndMaxNote(minNote, maxNote, ProfileManager.CurrentInstrument);
    }
}
