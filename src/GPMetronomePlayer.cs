using System;
using UnityEngine;

/// <summary>
/// The metronome of the background tracks: while it plays, a click sounds each time the playback
/// position crosses a beat of the song's time grid (the gameplay's). Going back sounds nothing.
/// </summary>
public class GPMetronomePlayer : MonoBehaviour, IMidiPlayer
{
    private static readonly TimeSpan ClickLength = TimeSpan.FromSeconds(0.1);

    private ISynth clickSynth;
    private double? lastBeat;

    public bool DoPlay { get; set; }

    public void SetPlaybackPosition(TimeSpan position)
    {
        var gameplay = MainGameplayController.Instance;
        MusicScoreTimeGrid grid = gameplay != null ? gameplay.TimeGrid : null;
        if (grid == null)
        {
            lastBeat = null;
            return;
        }
        double beat = grid.GetRolledOutBeatForAudioTime(position);
        if (DoPlay && lastBeat.HasValue && beat > lastBeat.Value && Math.Floor(beat) > Math.Floor(lastBeat.Value))
        {
            if (clickSynth == null)
            {
                clickSynth = SynthFactory.SynthForClick();
            }
            clickSynth.PlayMidiNote(NotePlayer.ClickMidiNormalNote, TimeSpan.Zero, ClickLength, 1f);
        }
        lastBeat = beat;
    }

    private void OnDestroy()
    {
        if (clickSynth != null)
        {
            clickSynth.Dispose();
            clickSynth = null;
        }
    }
}
