/*
 * Plays notes through a single synth, chosen once from the profile's current instrument, whenever
 * one of several mini-games raises its static play events. Awake subscribes the handlers first and
 * then builds the synth; OnDestroy removes the same handlers and disposes the synth. Tablature
 * handlers turn each sounded string of a chord shape into a MIDI note with a short strum offset.
 * Sheet handlers play every listed note at the same moment. Each delayed variant waits in a
 * coroutine and then calls its immediate counterpart.
 */
using System;
using System.Collections;
using UnityEngine;

public class MiniGameSynthesizer : MonoBehaviour
{
    /// <summary>
    /// Set only in Init. It stays null if the instrument matches no case, and then every play
    /// method silently does nothing.
    /// </summary>
    private ISynth instrumentSynth;
    
    private void Awake()
    {
        // These events are static and outlive this component, so every subscription here has a
        // matching removal in OnDestroy.
        MiniGame1_ChordQuiz.OnPlaySynthDelay_Tablature += PlayTablature_WithDelay;
        MiniGame1_ChordQuiz.OnPlaySynth_Tablature += PlayTablature;
        MiniGame1_ChordQuiz.OnPlaySynthDelay_Sheet += PlaySheet_WithDelay;
        MiniGame1_ChordQuiz.OnPlaySynth_Sheet += PlaySheet;
        
        MiniGame_Tap.OnPlaySynth += PlayTablature;
        MiniGameTutorialTap.OnPlaySynthDelay_Tablature += PlayTablature_WithDelay;
        
        MiniGame3_EarTrainer.OnPlaySynthDelay_Tablature += PlayTablature_WithDelay;
        MiniGame3_EarTrainer.OnPlaySynth_Tablature += PlayTablature;
        MiniGame3_EarTrainer.OnPlaySynthDelay_Sheet += PlaySheet_WithDelay;
        MiniGame3_EarTrainer.OnPlaySynth_Sheet += PlaySheet;

        MiniGame_Speaker.OnPlaySynth_Tablature += PlayTablature;
        MiniGame_Speaker.OnPlaySynthDelay_Tablature += PlayTablature_WithDelay;
        MiniGame_Speaker.OnPlaySynth_Sheet += PlaySheet;
        MiniGame_Speaker.OnPlaySynthDelay_Sheet += PlaySheet_WithDelay;

        MiniGamePresentMenu.OnPlaySynthDelay_Tablature += PlayTablature_WithDelay;
        MiniGamePresentMenu.OnPlaySynthDelay_Sheet += PlaySheet_WithDelay;
        
        Init();
    }

    private void OnDestroy()
    {
        MiniGame1_ChordQuiz.OnPlaySynthDelay_Tablature -= PlayTablature_WithDelay;
        MiniGame1_ChordQuiz.OnPlaySynth_Tablature -= PlayTablature;
        MiniGame1_ChordQuiz.OnPlaySynthDelay_Sheet -= PlaySheet_WithDelay;
        MiniGame1_ChordQuiz.OnPlaySynth_Sheet -= PlaySheet;
        
        MiniGame_Tap.OnPlaySynth -= PlayTablature;
        MiniGameTutorialTap.OnPlaySynthDelay_Tablature -= PlayTablature_WithDelay;
        
        MiniGame3_EarTrainer.OnPlaySynthDelay_Tablature -= PlayTablature_WithDelay;
        MiniGame3_EarTrainer.OnPlaySynth_Tablature -= PlayTablature;
        MiniGame3_EarTrainer.OnPlaySynthDelay_Sheet -= PlaySheet_WithDelay;
        MiniGame3_EarTrainer.OnPlaySynth_Sheet -= PlaySheet;

        MiniGame_Speaker.OnPlaySynth_Tablature -= PlayTablature;
        MiniGame_Speaker.OnPlaySynthDelay_Tablature -= PlayTablature_WithDelay;
        MiniGame_Speaker.OnPlaySynth_Sheet -= PlaySheet;
        MiniGame_Speaker.OnPlaySynthDelay_Sheet -= PlaySheet_WithDelay;

        MiniGamePresentMenu.OnPlaySynthDelay_Tablature -= PlayTablature_WithDelay;
        MiniGamePresentMenu.OnPlaySynthDelay_Sheet -= PlaySheet_WithDelay;
        
        // The synth is released only after every handler has been removed, so no event can reach
        // it afterwards.
        Disposable.SafeDispose(ref instrumentSynth);
    }

    private void Init()
    {
        // This guard means repeated calls keep the first synth. A later change of profile
        // instrument does not replace it.
        if (instrumentSynth == null)
        {
            switch (ProfileManager.CurrentInstrument)
            {
                case (Instrument.EB_Bass):
                    instrumentSynth = SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)25, 6);
                    break;
                
                case (Instrument.Ukulele):
                    instrumentSynth = SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)0, 10);
                    break;
                
                case (Instrument.Drums):
                    instrumentSynth = SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)128, 6);
                    break;
                
                case (Instrument.Guitar):
                    instrumentSynth = SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)32, 6);
                    break;
                
                case (Instrument.Voice):
                    instrumentSynth = SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)54, 2);
                    break;
            }
        }
    }

    private void PlayMidi_WithDelay(float delay, int note)
    {
        // The coroutine belongs to this component. Unity stops it if the object is disabled or
        // destroyed before the delay ends, so the note never plays.
        StartCoroutine(PlayMidi_Coroutine(delay, note));
    }
    IEnumerator PlayMidi_Coroutine(float delay, int note)
    {
        // WaitForSeconds counts scaled time, so a time scale of zero holds the note back
        // indefinitely.
        yield return new WaitForSeconds(delay);
        PlayMidi(note);
    }

    private void PlayMidi(int note)
    {
        if (instrumentSynth != null)
        {
            instrumentSynth.PlayMidiNote
            (
                note,
                TimeSpan.Zero,
                TimeSpan.FromSeconds(0.75f),
                1f
            );
        }
    }
    
    private void PlayTablature_WithDelay(float delay, MiniGame.ChordShape chord)
    {
        StartCoroutine(PlayChord_Coroutine(delay, chord));
    }
    IEnumerator PlayChord_Coroutine(float delay, MiniGame.ChordShape chord)
    {
        yield return new WaitForSeconds(delay);
        PlayTablature(chord);
    }

    private void PlayTablature(MiniGame.ChordShape chord)
    {
        // A null or empty strings array plays nothing.
        if (instrumentSynth != null && chord.strings != null && chord.strings.Length > 0)
        {
            // The start offset is 0.025 * (5 - i). Index 5 starts at 0 s, index 4 at 0.025 s and
            // index 0 at 0.125 s, so the chord strums from the highest index down to index 0.
            for (int i = chord.strings.Length - 1; i >= 0; i--)
            {
                // A value of -1 marks a string that is not played. The strings that do sound keep
                // their index-based offsets, so the gaps between them stay fixed.
                if (chord.strings[i] != -1)
                {
                    instrumentSynth.PlayMidiNote
                    (
                        MiniGame.FretToMidi(i, chord.strings[i], chord.firstFret),
                        TimeSpan.FromSeconds(0.025f * (5 - i)),
                        TimeSpan.FromSeconds(0.75f),
                        1f
                    );
                }
            }
        }
    }
    
    private void PlaySheet_WithDelay(float delay, MiniGame.SheetNotes sheet)
    {
        StartCoroutine(PlaySheet_Coroutine(delay, sheet));
    }
    IEnumerator PlaySheet_Coroutine(float delay, MiniGame.SheetNotes sheet)
    {
        yield return new WaitForSeconds(delay);
        PlaySheet(sheet);
    }

    private void PlaySheet(MiniGame.SheetNotes sheet)
    {
        // A null or empty notes array plays nothing.
        if (instrumentSynth != null && sheet.notes != null && sheet.notes.Length > 0)
        {
            for (int i = sheet.notes.Length - 1; i >= 0; i--)
            {
                // Every note gets a zero offset and 0.5 s, so the sheet sounds as one block chord
                // rather than a sequence.
                instrumentSynth.PlayMidiNote
                (
                    MiniGame.NoteToMidi(sheet.notes[i].name, sheet.notes[i].octave, sheet.notes[i].extra),
                    TimeSpan.Zero,
                    TimeSpan.FromSeconds(0.5f),
                    1f
                );
            }
        }
    }
}
