using System;
using UniRx;
using UnityEngine;

/// <summary>
/// The labels of the practice loop's ends over the note view: each end is labelled with the
/// number of its bar (counted from 1) and placed at the screen position of the loop's first
/// (or last) event. An end whose event is not on screen, or a song without a loop, has no label.
/// The view that draws the notes updates them when it is shown again (its event positions change).
/// </summary>
public static class LoopMarkerLabels
{
    public struct Label
    {
        public string Text;
        public Vector2 ScreenPosition;
    }

    public static readonly ReactiveProperty<Label?> LoopStartLabel = new ReactiveProperty<Label?>();
    public static readonly ReactiveProperty<Label?> LoopEndLabel = new ReactiveProperty<Label?>();

    public static void UpdateLoopMarkerText(Func<ExerciseEvent, Vector2?> getScreenPosition)
    {
        var song = LanleTor.Instance.GetExerciseSong();
        var track = LanleTor.Instance.GetExerciseAudioTrack();
        if (song == null || song.Exercise == null || song.TempoTrack == null || track == null || track.LoopEndTime <= track.LoopStartTime)
        {
            LoopStartLabel.Value = null;
            LoopEndLabel.Value = null;
            return;
        }

        LoopStartLabel.Value = MakeLabel(song.Exercise.FindFirstEventAtOrAfter(track.LoopStartTime), track.LoopStartTime, song.TempoTrack, getScreenPosition);
        LoopEndLabel.Value = MakeLabel(song.Exercise.FindLastEventAtOrBefore(track.LoopEndTime), track.LoopEndTime, song.TempoTrack, getScreenPosition);
    }

    private static Label? MakeLabel(ExerciseEvent loopEvent, TimeSpan time, TempoTrack tempoTrack, Func<ExerciseEvent, Vector2?> getScreenPosition)
    {
        var position = loopEvent != null ? getScreenPosition(loopEvent) : null;
        if (position == null)
        {
            return null;
        }
        return new Label { Text = (tempoTrack.GetMeasureIndex(time) + 1).ToString(), ScreenPosition = position.Value };
    }
}
