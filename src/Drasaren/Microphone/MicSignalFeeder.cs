/*
 * Delivers microphone input from the audio engine to registered sink callbacks, stamping each
 * chunk with an estimated capture time. Recording is counted through RequestRecording: the first
 * request adds a buffer consumer to the engine and creates an evaluation loop, and disposing the
 * last request removes both. The loop runs Evaluate only while the input and output devices both
 * report running, on a threaded runner or on the main thread depending on UseThread. Evaluate
 * drains the consumer buffer region by region and hands each region to every sink. consumerLock
 * guards the consumer and the loop, and the sinks list has its own lock.
 */
namespace Drasaren.Microphone {
    public class MicSignalFeeder : System.IDisposable {
        public delegate void AudioSignalSink(ArraySlice samples, DSPTime timestamp);

        /// <summary>
        /// Only the 0 to 1 and 1 to 0 transitions of the count start or stop recording, so
        /// overlapping requests share one consumer; each disposal lowers the count once.
        /// </summary>
        private class RecordingRequest : System.IDisposable {
            private readonly MicSignalFeeder feeder;

            public RecordingRequest(MicSignalFeeder feeder) {
                this.feeder = feeder;
                feeder.recordingRequests++;
                if (feeder.recordingRequests == 1) {
                    feeder.StartRecording();
                }
            }

            public void Dispose() {
                feeder.recordingRequests--;
                if (feeder.recordingRequests == 0) {
                    feeder.StopRecording();
                }
            }
        }

        /// <summary>
        /// Turns device-state and UseThread changes into a running or absent evaluation runner, and
        /// lives from the first recording request until recording stops.
        /// </summary>
        private class EvaluationLoop : System.IDisposable {
            private System.IDisposable runner;

            private System.IDisposable subscription;

            public EvaluationLoop(MicSignalFeeder feeder) {
                // Input and output states are reduced to one both-running flag, which is paired
                // with UseThread. DistinctUntilChanged rebuilds the runner only when that pair
                // changes. For example, if output stops while UseThread is true, the pair becomes
                // (false, true) and Start installs no runner.
                subscription = UniRx.ObservableExtensions.Subscribe<UniRx.Tuple<bool, bool>>(UniRx.Observable.DistinctUntilChanged<UniRx.Tuple<bool, bool>>(UniRx.Observable.CombineLatest<bool, bool, UniRx.Tuple<bool, bool>>(UniRx.Observable.CombineLatest<AudioDeviceRunState, AudioDeviceRunState, bool>((UniRx.IObservable<AudioDeviceRunState>)feeder.engine.InputState, (UniRx.IObservable<AudioDeviceRunState>)feeder.engine.OutputState, (System.Func<AudioDeviceRunState, AudioDeviceRunState, bool>)BothRunning), (UniRx.IObservable<bool>)feeder.UseThread, (System.Func<bool, bool, UniRx.Tuple<bool, bool>>)UniRx.Tuple.Create<bool, bool>)), (System.Action<UniRx.Tuple<bool, bool>>)delegate (UniRx.Tuple<bool, bool> state)
                {
                    Start(feeder, state.Item1, state.Item2);
                });
            }

            private void Start(MicSignalFeeder feeder, bool devicesRunning, bool useThread) {
                // SafeAssign receives the runner built for the new state in place of the current
                // one. If the devices are not both running, the factory yields null and no
                // evaluation is scheduled.
                Disposable.SafeAssign<System.IDisposable>(ref runner, (System.Func<System.IDisposable>)delegate
                {
                    if (devicesRunning) {
                        System.Action evaluate = delegate
                        {
                            // Failures are logged here so that one bad pass does not escape into
                            // the runner.
                            try {
                                feeder.Evaluate();
                            }
                            catch (System.Exception ex) {
                                Log.Error("Error in evaluation thread: " + ex);
                            }
                        };
                        // The threaded variant is given a 10 ms interval. The main-thread variant
                        // takes only the action.
                        return useThread ? Runnable.MakeThreaded(evaluate, System.TimeSpan.FromMilliseconds(10.0)) : Runnable.MakeMainThread(evaluate);
                    }
                    return null;
                });
            }

            public void Dispose() {
                // The subscription is dropped first, so a late state change cannot create a new
                // runner after the runner has been disposed.
                Disposable.SafeDispose<System.IDisposable>(ref subscription);
                Disposable.SafeDispose<System.IDisposable>(ref runner);
            }

            private static bool BothRunning(AudioDeviceRunState input, AudioDeviceRunState output) {
                return input.Running && output.Running;
            }
        }

        private AudioEngine engine;

        /// <summary>
        /// Used both as the consumer buffer size and as the largest region requested per read in
        /// Evaluate.
        /// </summary>
        private const int ConsumerBufferSize = 131072;

        public static readonly YLog Log = new YLog("MicSignalFeeder", YLog.Level.Verbose);

        private AudioEngine.BufferConsumer consumer;

        public readonly UniRx.BoolReactiveProperty UseThread = new UniRx.BoolReactiveProperty(true);

        private readonly System.Collections.Generic.List<AudioSignalSink> sinks = new System.Collections.Generic.List<AudioSignalSink>();

        private double secondsPerSample;

        private EvaluationLoop evaluationLoop;

        private int recordingRequests;

        /// <summary>
        /// Held by Evaluate and by Start/StopRecording, so the consumer is never swapped or
        /// disposed during a drain.
        /// </summary>
        private readonly object consumerLock = new object();

        /// <summary>
        /// Evaluate skips a pass instead of blocking its thread when Start or Stop holds the lock
        /// longer than this.
        /// </summary>
        private static readonly System.TimeSpan LockTimeout = System.TimeSpan.FromMilliseconds(20.0);

        public MicSignalFeeder(AudioEngine engine) {
            this.engine = engine;
            secondsPerSample = 1.0 / (double)AudioEngine.SampleRate;
        }

        /// <summary>
        /// Stops recording at once whatever requests are still open; the request count is left
        /// unchanged.
        /// </summary>
        public void Dispose() {
            StopRecording();
        }

        /// <summary>
        /// Each call adds one list entry, so adding the same delegate twice delivers twice. The
        /// returned disposable removes one entry. Because Evaluate holds the same lock while
        /// calling sinks, removal waits for any delivery in progress.
        /// </summary>
        public System.IDisposable AddAudioSignalSink(AudioSignalSink sink) {
            lock (sinks) {
                sinks.Add(sink);
            }
            return Disposable.FromAction((System.Action)delegate
            {
                lock (sinks) {
                    sinks.Remove(sink);
                }
            });
        }

        public System.IDisposable RequestRecording() {
            return new RecordingRequest(this);
        }

        private void Evaluate() {
            // TryEnter with a timeout, so the evaluation runner never waits indefinitely on
            // consumerLock.
            if (!System.Threading.Monitor.TryEnter(consumerLock, LockTimeout)) {
                Log.Warning("Could not acquire consumerLock");
                return;
            }
            try {
                if (consumer == null) {
                    Log.Warning("consumer is null");
                    return;
                }
                // Capacity is read once, so samples that arrive during this pass are left for the
                // next one. The timestamps below are measured against this snapshot.
                int readCapacity = consumer.Buffer.ReadCapacity;
                DSPTime now = engine.PreviousInputProcessTime();
                while (readCapacity > 0) {
                    // A region may hold fewer samples than requested, so the loop advances by the
                    // region's actual Count.
                    ArraySlice readRegion = consumer.Buffer.GetReadRegion(ConsumerBufferSize);
                    int count = readRegion.Count;
                    int samplesAfterRegion = readCapacity - count;
                    // Stamps each region with the time of its last sample, taking the newest
                    // sample as captured at now. Example: readCapacity 1000 and a 600-sample
                    // region give 400 samples after it, so timestamp = now − 400 ×
                    // secondsPerSample; the next 400-sample region gets now.
                    DSPTime timestamp = now - TimeExtensions.SecondsToTimeSpan((double)samplesAfterRegion * secondsPerSample);
                    lock (sinks) {
                        for (int i = 0; i != sinks.Count; i++) {
                            try {
                                sinks[i](readRegion, timestamp);
                            }
                            catch (System.Exception ex) {
                                Log.Warning("Swallowing exception from MicSignalFeeder sink: " + ex);
                            }
                        }
                    }
                    readCapacity -= count;
                    // The read is committed only after every sink has returned, so the region's
                    // samples stay in place while sinks read them.
                    consumer.Buffer.CommitRead(count);
                }
            }
            finally {
                System.Threading.Monitor.Exit(consumerLock);
            }
        }

        private void StartRecording() {
            lock (consumerLock) {
                // Any earlier consumer is dropped first, so only one consumer is attached to the
                // engine. The loop is created only if absent.
                DisposeConsumer();
                consumer = engine.AddConsumer(ConsumerBufferSize, 0);
                if (evaluationLoop == null) {
                    evaluationLoop = new EvaluationLoop(this);
                }
            }
        }

        public bool IsRecording() {
            return consumer != null;
        }

        private void StopRecording() {
            lock (consumerLock) {
                // The loop is disposed before the consumer so that no new runner is scheduled
                // against a consumer being removed.
                Disposable.SafeDispose<EvaluationLoop>(ref evaluationLoop);
                DisposeConsumer();
            }
        }

        private void DisposeConsumer() {
            Disposable.SafeDispose<AudioEngine.BufferConsumer>(ref consumer);
        }
    }
}
