/*
 * Jump-target platform holding one MIDI note: it labels itself with the note name plus octave, and
 * when played it flashes yellow while the synth sounds the note for the same one-second span.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class DeliveryVoiceTrainerPlatform : MonoBehaviour
{
  public const float NoteFlashDuration = 1.0f;

  public Transform JumpingPoint;
  public Renderer MainRenderer;
  public TextMesh NoteTextLabel;

  private Color initialColor;
  private int midiNote;

  void Start()
  {
    initialColor = MainRenderer.material.color;
  }

  public void SetMidiNote(int note)
  {
    midiNote = note;

    if (NoteTextLabel != null)
    {
      int octave = MidiUtilities.GetMidiNoteOctave(note);
      NoteTextLabel.text = NoteNames.MidiNoteToCommonNoteName(note) + octave;
    }
  }

  public void PlayMidiNote(ISynth synth)
  {
    ColorFlash(Color.yellow, NoteFlashDuration);
    synth.PlayMidiNote(midiNote, TimeSpan.Zero, TimeSpan.FromSeconds(NoteFlashDuration), 1f);
  }

  public void ColorFlash(Color color, float duration)
  {
    MainRenderer.material.color = color;
    // Any fade still running is killed so it cannot keep overwriting the color just set above.
    MainRenderer.material.DOKill();
    MainRenderer.material.DOColor(initialColor, duration);
  }
}
