/*
 * Unity singleton that forwards tuning calls to the Tuner of the shared LanleTor exercise. The
 * Tuner and exercise are cached in Awake, so every API method relies on Awake having run.
 * SetTuningNotes stores note names and octaves locally and sends only the frequencies to the
 * tuner, so the lookup methods index arrays parallel to those frequencies.
 */
using System;
using Drasaren.WelEvaluator;
using UnityEngine;

public class MicrophoneHandler : SingletonBehaviour<MicrophoneHandler>
{
  // Exercise tuner for all tuning modes.
  private Tuner tunerObject;
  
  // The exercise to apply the mode to.
  private ExerciseSong exerciseSong;

  private string[] tuningNoteNames;
  private int[] tuningNoteOctaves;
  
  #region Singleton

  void Awake()
  {
    RegisterSingleton();
    // Needs LanleTor ready at Awake; the tuner is fetched once and never refreshed.
    tunerObject = LanleTor.Instance.GetExercise().GetTuner();
    exerciseSong = LanleTor.Instance.GetExercise();
  }

  void OnDestroy()
  {
    UnregisterSingleton();
  }
  
  #endregion

  #region API

  public void DoWithTunerState(Action<Tuner.IState> p)
  {
    tunerObject.UpdateFromState(p);
  }

  /// <summary>
  /// The runtime type name is passed along with the flag.
  /// </summary>
  public void SetTuningMode(bool active)
  {
    exerciseSong.SetTuningMode(active, GetType().ToString());
  }

  public bool isTunerObjectNull()
  {
    return tunerObject == null;
  }

  public void SetMode(int mod)
  {
    tunerObject.SetMode(mod);
  }

  /// <summary>
  /// Throws if SetTuningNotes has not been called or num is out of range.
  /// </summary>
  public string GetTuningNoteName(int num)
  {
    return tuningNoteNames[num];
  }

  public int GetTuningNoteOctave(int num)
  {
    return tuningNoteOctaves[num];
  }

  public void ResetNotePresenceAndCounters()
  {
    tunerObject.ResetNotePresenceAndCounters();
  }

  public void SetTuningNotes(float[] freqs, string[] names, int[] octaves)
  {
    // A length mismatch is only logged; the arrays are still stored and passed on.
    if (freqs.Length != names.Length || freqs.Length != octaves.Length)
    {
      Debug.LogError("Given tuning notes frequencies and note names lengths must match!");
    }

    tuningNoteNames = names;
    tuningNoteOctaves = octaves;
    tunerObject.SetTuningNotes(freqs);
  }

  public void SetTuningMinAndMaxNote(int min, int max)
  {
    tunerObject.SetMinAndMaxNote(min, max);
  }

  #endregion
}
