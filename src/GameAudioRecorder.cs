/*
 * Captures the engine's playback output through two buffer consumers, read out as left and right
 * sample slices; Dispose releases both consumers.
 */
using System;

public class GameAudioRecorder : IDisposable
{
    private AudioEngine.BufferConsumer[] consumers;

    public GameAudioRecorder(AudioEngine engine, int playbackChannelCount)
    {
        consumers = new AudioEngine.BufferConsumer[2] {
            engine.AddOutputConsumer(playbackChannelCount, 0),
            engine.AddOutputConsumer(playbackChannelCount, 1)
        };
    }

    public void Dispose()
    {
        Disposable.SafeDisposeAll(ref consumers);
    }

    public int ReadCapacity {
        get {
            return Math.Min(consumers[0].Buffer.ReadCapacity, consumers[1].Buffer.ReadCapacity);
        }
    }

    public int GetPlaybackBufferData(ArraySlice playback_left, ArraySlice playback_right)
    {
        // Reads the same count into both sides so they stay aligned. With capacities 300 and 280,
        // a 256-sample left slice and a 512-sample right slice, 256 samples go to each.
        int playbackCount = Math.Min(Math.Min(ReadCapacity, playback_left.Count), playback_right.Count);
        consumers[0].Buffer.Read(playback_left.Take(playbackCount));
        consumers[1].Buffer.Read(playback_right.Take(playbackCount));
        return playbackCount;
    }
}
