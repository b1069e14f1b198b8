using System;
using System.Runtime.InteropServices;
using Drasaren.Microphone;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The string tuner: a native analyser (PrivarenDSP) fed with the microphone's samples. It is given the
    /// frequencies of the strings to tune and a range of MIDI notes it listens for; its state tells which
    /// string it hears, how far off it is, how much of the time it was in tune, and a history of its
    /// readings (semitones off the heard string, float.MinValue where there was none).
    /// It hears the microphone while tuning mode is on (SetListening), which keeps a recording request
    /// of the feeder open.
    /// </summary>
    public class Tuner : NativeWrapper
    {
        /// <summary>How many readings the native side keeps in its history ring.</summary>
        public const int TuningOutputCount = 128;

        public interface IState
        {
            /// <summary>Index of the tuning note (string) heard now, or null.</summary>
            int? CurrentNote { get; }
            bool CanHearANote { get; }
            /// <summary>Where the next reading goes in TuningOutputs; the latest is the one before.</summary>
            int CurrentTuningOutputId { get; }
            /// <summary>How far the heard note is off its string, in cents.</summary>
            float FrequencyDifference { get; }
            /// <summary>How much of the recent time the string was in tune, 0 to 1.</summary>
            float InTuneRatio { get; }
            float[] NoteFrequencies { get; }
            int NumberOfTuningNotes { get; }
            /// <summary>The string the player seems to play instead of the chosen one, or null.</summary>
            int? PossibleWrongStringId { get; }
            float[] TuningOutputs { get; }
        }

        [StructLayout(LayoutKind.Sequential)]
        struct NativeState
        {
            public int currentNote;
            public int canHearANote;
            public int currentTuningOutputId;
            public float frequencyDifference;
            public float inTuneRatio;
            public int possibleWrongStringId;
        }

        class State : IState
        {
            public int? CurrentNote { get; set; }
            public bool CanHearANote { get; set; }
            public int CurrentTuningOutputId { get; set; }
            public float FrequencyDifference { get; set; }
            public float InTuneRatio { get; set; }
            public float[] NoteFrequencies { get; set; }
            public int NumberOfTuningNotes { get { return NoteFrequencies.Length; } }
            public int? PossibleWrongStringId { get; set; }
            public float[] TuningOutputs { get; set; }
        }

        [DllImport("PrivarenDSP")]
        static extern UIntPtr Tuner_Init(int minimumNoteMidi, int maximumNoteMidi, int sampleRate);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_Destroy(UIntPtr tuner);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_ProcessSamples(UIntPtr tuner, float[] samples, UIntPtr start, UIntPtr end);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_SetTuningNotes(UIntPtr tuner, float[] frequencies, int count);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_SetMode(UIntPtr tuner, int mode);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_SetMinAndMaxNote(UIntPtr tuner, int minimumNoteMidi, int maximumNoteMidi, int instrument);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_ResetNotePresenceAndCounters(UIntPtr tuner);

        [DllImport("PrivarenDSP")]
        static extern void Tuner_GetState(UIntPtr tuner, out NativeState state, float[] tuningOutputs, int tuningOutputCount);

        readonly object nativeLock = new object();
        readonly MicSignalFeeder feeder;
        readonly State state = new State { NoteFrequencies = new float[0], TuningOutputs = new float[TuningOutputCount] };
        IDisposable sink;
        IDisposable recording;

        public Tuner(MicSignalFeeder micSignalFeeder, int minimumTuningNoteMidi, int maximumTuningNoteMidi)
            : base(Tuner_Init(minimumTuningNoteMidi, maximumTuningNoteMidi, AudioEngine.SampleRate))
        {
            feeder = micSignalFeeder;
            sink = feeder.AddAudioSignalSink(OnSamples);
        }

        /// <summary>Tuning mode: while on, the microphone records and the tuner hears it.</summary>
        public void SetListening(bool listening)
        {
            if (listening && recording == null)
            {
                recording = feeder.RequestRecording();
            }
            else if (!listening)
            {
                Disposable.SafeDispose(ref recording);
            }
        }

        /// <summary>Reads the tuner's state now and hands it to the action (on the caller's thread).</summary>
        public void UpdateFromState(Action<IState> statePostProcessing)
        {
            NativeState native;
            lock (nativeLock)
            {
                Tuner_GetState(NativeHandle, out native, state.TuningOutputs, state.TuningOutputs.Length);
            }
            state.CurrentNote = native.currentNote < 0 ? (int?)null : native.currentNote;
            state.CanHearANote = native.canHearANote != 0;
            state.CurrentTuningOutputId = native.currentTuningOutputId;
            state.FrequencyDifference = native.frequencyDifference;
            state.InTuneRatio = native.inTuneRatio;
            state.PossibleWrongStringId = native.possibleWrongStringId < 0 ? (int?)null : native.possibleWrongStringId;
            statePostProcessing(state);
        }

        /// <summary>-1 tunes automatically (the nearest string); another value tunes that string.</summary>
        public void SetMode(int mode)
        {
            lock (nativeLock)
            {
                Tuner_SetMode(NativeHandle, mode);
            }
        }

        public void ResetNotePresenceAndCounters()
        {
            lock (nativeLock)
            {
                Tuner_ResetNotePresenceAndCounters(NativeHandle);
            }
        }

        /// <summary>The frequencies (Hz) of the strings, one a tuning note; the state indexes them.</summary>
        public void SetTuningNotes(float[] tuningNoteFrequencies)
        {
            lock (nativeLock)
            {
                Tuner_SetTuningNotes(NativeHandle, tuningNoteFrequencies, tuningNoteFrequencies.Length);
            }
            state.NoteFrequencies = (float[])tuningNoteFrequencies.Clone();
        }

        public void SetMinAndMaxNote(int minimumNoteMidi, int maximumNoteMidi, Instrument instrument)
        {
            lock (nativeLock)
            {
                Tuner_SetMinAndMaxNote(NativeHandle, minimumNoteMidi, maximumNoteMidi, (int)instrument);
            }
        }

        void OnSamples(ArraySlice samples, DSPTime timestamp)
        {
            lock (nativeLock)
            {
                Tuner_ProcessSamples(NativeHandle, samples.Data, ToSizeT(samples.Offset), ToSizeT(samples.Offset + samples.Count));
            }
        }

        protected override void ManagedDispose()
        {
            Disposable.SafeDispose(ref sink);
            Disposable.SafeDispose(ref recording);
        }

        protected override void NativeDispose()
        {
            Tuner_Destroy(NativeHandle);
        }
    }
}
