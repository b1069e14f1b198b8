using System.Collections.Generic;

public static partial class AnalyticsHelper
{
    /// <summary>
    /// Logs the state of the audio devices as a song ends (running, sample rates), with the song's id.
    /// </summary>
    public static void AddAudioSnapshot(SongData song)
    {
        var data = new Dictionary<string, object> { { "Song Id", song.SongId } };
        AudioEngine engine = AudioEngine.Instance;
        if (engine != null)
        {
            AddDeviceState(data, "Input", engine.InputState.Value);
            AddDeviceState(data, "Output", engine.OutputState.Value);
        }
        AnalyticsService.LogEvent("Audio Snapshot", data, true, false);
    }

    private static void AddDeviceState(Dictionary<string, object> data, string device, AudioDeviceRunState state)
    {
        if (state == null)
        {
            return;
        }
        data[device + " Running"] = state.Running;
        data[device + " Sample Rate"] = state.SampleRate;
    }
}
