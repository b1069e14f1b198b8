/// <summary>
/// Plays a test signal through the engine's output while recording the input for a fixed number
/// of samples; recordedSignal stays null until the recording is complete.
/// </summary>
internal class SineSweepPlayback : System.IDisposable {
    private readonly SyncedMeasurement measurement;

    public SineSweepPlayback(AudioEngine engine, float[] signal, int recordingLength) {
        measurement = new SyncedMeasurement(engine, signal, recordingLength);
    }

    public float[] recordedSignal {
        get { return measurement.Result; }
    }

    public void Dispose() {
        measurement.Dispose();
    }
}
