/*
 * Drives a player synth from the MIDI enabled setting. Every emitted value is pushed to the
 * current synth's enabled flag, and the synth is loaded or unloaded only when the value changes.
 */
using System;
using UnityEngine;
using UniRx;
using Privaren;

public class MidiSynthController {
    private MidiFeaturesService m_Settings;

    public MidiSynthController(MidiFeaturesService settings, PlayerSynthProxy synthProxy) {
        settings.MidiEnabled.Do(delegate (bool enabled) {
            synthProxy.DoWithSynth(delegate (PlayerSynth synth) {
                synth.SetEnabled(enabled);
            });
        }).Subscribe();
        // DistinctUntilChanged keeps repeated equal values from reloading or unloading the synth.
        settings.MidiEnabled.DistinctUntilChanged().Subscribe(delegate (bool enabled) {
            UpdateSynth(synthProxy, enabled);
        });
    }

    /// <summary>
    /// Loading comes before configuring, so the sensitivity, volume and enabled values go to the
    /// newly loaded synth.
    /// </summary>
    void UpdateSynth(PlayerSynthProxy synthProxy, bool enabled) {
        if (enabled) {
            synthProxy.LoadSynth(AudioEngine.Instance, SynthFactory.SFZFilename("PianoSmall"), 70f);
            synthProxy.DoWithSynth(delegate (PlayerSynth synth) {
                synth.SetSensitivity(AppSettings.GetMidiSensitivity());
                synth.SetVolume(1f);
                synth.SetEnabled(enabled);
            });
        } else {
            synthProxy.UnloadSynth();
        }
    }
}
