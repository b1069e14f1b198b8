/*
 * Wraps a native audio engine library and exposes it to Unity code as one shared engine object
 * with reactive state. A single AudioEngine is created, at most one at a time, and its native
 * handle is passed into every call made through the P/Invoke declarations. Nested wrapper classes
 * register producers, which feed audio in, and consumers, which copy audio out, with that handle;
 * each one unregisters itself from the native engine when disposed. Device control calls such as
 * start, stop, pause, resume and select are returned as observables delivered on the main thread.
 * The input state, output state and selected devices are held in reactive properties that callers
 * read synchronously or subscribe to.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ModestTree.Util;
using UniRx;
using UnityEngine;


public class AudioEngine : NativeWrapper
{
    private const string DllName = "PrivarenDSP";

    public static AudioEngine Instance { get; private set; }

    /// <summary>
    /// Creates the one engine if none exists yet, so Instance is set afterwards.
    /// </summary>
    public static AudioEngine EnsureInstance()
    {
        return Instance ?? new AudioEngine();
    }

    /// <summary>
    /// Filled in by a native call when the class is first used, before any engine instance exists,
    /// so it does not depend on AudioEngineInit having run.
    /// </summary>
    public static readonly int SampleRate = AudioEngineSampleRate();

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineInit();

    [DllImport(DllName)]
    static extern void AudioEngineDestroy(UIntPtr engine);

    [DllImport(DllName)]
    static extern int AudioEngineSampleRate();

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineGetSettingsString(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineSelectDevices(UIntPtr engine, NativeObservable.Callbacks callbacks,
        [MarshalAs(UnmanagedType.LPArray)] byte[] inputDeviceName,
        [MarshalAs(UnmanagedType.LPArray)] byte[] outputDeviceName,
        [MarshalAs(UnmanagedType.LPArray)] byte[] settings);

    [DllImport(DllName)]
    static extern UIntPtr AudioDriverAddAudioFileProducer(UIntPtr engine, UIntPtr file);

    [DllImport(DllName)]
    static extern void AudioDriverRemoveAudioFileProducer(UIntPtr producer);

    [DllImport(DllName)]
    static extern void AudioDriverAudioFileProducerPause(UIntPtr producer, bool paused);

    [DllImport(DllName)]
    static extern void AudioDriverAudioFileProducerSetVolume(UIntPtr producer, float volume);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineStart(UIntPtr engine, NativeObservable.Callbacks callbacks, int bufferSize,
        [MarshalAs(UnmanagedType.LPArray)] byte[] inputMapping, int count);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineStartWithDefaults(UIntPtr engine, NativeObservable.Callbacks callbacks, bool onlyDefaultDevices);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineStartFromSettingsString(UIntPtr engine, NativeObservable.Callbacks callbacks, [MarshalAs(UnmanagedType.LPArray)] byte[] settings);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineStop(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEnginePause(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineResume(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineSelectedDevices(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineInputState(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineOutputState(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineDeviceTypes(UIntPtr engine, NativeObservable.Callbacks callbacks);

    [DllImport(DllName)]
    static extern Int64 AudioEnginePreviousInputProcessTime(UIntPtr engine);

    [DllImport(DllName)]
    static extern Int64 AudioEnginePreviousOutputProcessTime(UIntPtr engine);

    [DllImport(DllName)]
    static extern void AudioEngineSimulateFailure(UIntPtr engine);

    [DllImport(DllName)]
    static extern float AudioEngineGetMasterVolume(UIntPtr engine);
    
    [DllImport(DllName)]
    static extern void AudioEngineSetMasterVolume(UIntPtr engine, float volume);

    [DllImport(DllName)]
    static extern float AudioEngineGetInputLevel(UIntPtr engine);

    [DllImport(DllName)]
    static extern void AudioEngineEnableInputMonitoring(UIntPtr engine, bool enabled);

    [DllImport(DllName)]
    static extern bool AudioEngineInputMonitoringEnabled(UIntPtr engine);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineAddBufferProducer(UIntPtr engine, UIntPtr inputBuffer, UIntPtr outputBuffer);

    [DllImport(DllName)]
    static extern void AudioEngineRemoveBufferProducer(UIntPtr producer);

    [DllImport(DllName)]
    static extern void AudioEngineSetBufferProducerFilter(UIntPtr converter, UIntPtr filter);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineAddBufferConsumer(UIntPtr engine, UIntPtr buffer, int slot);

    [DllImport(DllName)]
    static extern void AudioEngineRemoveBufferConsumer(UIntPtr consumer);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineAddOutputConsumer(UIntPtr engine, UIntPtr buffer, int slot);

    [DllImport(DllName)]
    static extern void AudioEngineRemoveOutputConsumer(UIntPtr consumer);

    [DllImport(DllName)]
    static extern UIntPtr AudioEngineAddMixdownConsumer(UIntPtr engine, UIntPtr buffer);

    [DllImport(DllName)]
    static extern void AudioEngineRemoveMixdownConsumer(UIntPtr consumer);
    
    [DllImport(DllName)]
    static extern void AudioEngineApplyOutputLimiterSettings(UIntPtr soundDriver, DynamicsSettings settings);

    /// <summary>
    /// Feeds audio into the engine through a pair of native ring buffers, one for input and one for
    /// output, wrapped together as a StereoBuffer of the requested size.
    /// </summary>
    public class BufferProducer : NativeWrapper
    {
        public StereoBuffer Buffer { get; private set; }

        public BufferProducer(AudioEngine engine, int audioBufferSize) : this(engine, audioBufferSize,
            new NativeRingBuffer(audioBufferSize), new NativeRingBuffer(audioBufferSize)) {}

        /// <summary>
        /// The public constructor creates both ring buffers before this one runs, so their handles
        /// can be passed to the native registration inside the base constructor call.
        /// </summary>
        private BufferProducer(AudioEngine engine, int audioBufferSize, NativeRingBuffer inputBuffer,
            NativeRingBuffer outputBuffer) : base(AudioEngineAddBufferProducer(engine.NativeHandle,
            inputBuffer.NativeHandle, outputBuffer.NativeHandle))
        {
            Buffer = new StereoBuffer(inputBuffer, outputBuffer, audioBufferSize);
            // The native producer only received raw handles, so both ring buffer objects are
            // passed to PostponeGC here alongside being kept in Buffer.
            PostponeGC(inputBuffer);
            PostponeGC(outputBuffer);
        }

        protected override void NativeDispose()
        {
            AudioEngineRemoveBufferProducer(NativeHandle);
        }

        public void SetFilter(BiquadFilter filter)
        {
            // A null filter is sent as UIntPtr.Zero.
            var filterHandle = filter != null ? filter.NativeHandle : UIntPtr.Zero;
            AudioEngineSetBufferProducerFilter(NativeHandle, filterHandle);
        }
    }

    public class AudioFileProducer : NativeWrapper
    {
        public AudioFileProducer(AudioEngine engine, NativeAudioFile file)
            : base(AudioDriverAddAudioFileProducer(engine.NativeHandle, file.NativeHandle)) {}

        protected override void NativeDispose()
        {
            AudioDriverRemoveAudioFileProducer(NativeHandle);
        }

        /// <summary>
        /// Caches the last value written through Paused; the getter returns this field and does not
        /// ask the native side.
        /// </summary>
        bool paused;
        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                AudioDriverAudioFileProducerPause(NativeHandle, paused);
            }
        }

        /// <summary>
        /// Starts at 1 but is only sent to the native producer when Volume is assigned, and there
        /// is no getter.
        /// </summary>
        float volume = 1;
        public float Volume { set
            {
                volume = value;
                AudioDriverAudioFileProducerSetVolume(NativeHandle, volume);
            } }
    }
    
    /// <summary>
    /// Each subclass passes in the native registration function it needs and the matching removal
    /// call in NativeDispose, so creating and disposing a consumer always pair the same native
    /// entry points.
    /// </summary>
    public abstract class BufferConsumer : NativeWrapper
    {
        public NativeRingBuffer Buffer { get; private set; }

        public BufferConsumer(AudioEngine engine, int audioBufferSize,
            int slot, Func<UIntPtr, UIntPtr, int, UIntPtr> func)
            : this(engine, new NativeRingBuffer(audioBufferSize), slot, func) {}

        /// <summary>
        /// func receives the engine handle, the new ring buffer's handle and the slot, and its
        /// result becomes this wrapper's native handle.
        /// </summary>
        private BufferConsumer(AudioEngine engine, NativeRingBuffer buffer,
            int slot, Func<UIntPtr, UIntPtr, int, UIntPtr> func)
            : base(func(engine.NativeHandle, buffer.NativeHandle, slot))
        {
            Buffer = buffer;
            PostponeGC(buffer);
        }
    }

    public class InputConsumer : BufferConsumer
    {
        public InputConsumer(AudioEngine engine, int audioBufferSize,
            int slot) : base(engine, audioBufferSize, slot, AudioEngineAddBufferConsumer){}

        protected override void NativeDispose()
        {
            AudioEngineRemoveBufferConsumer(NativeHandle);
        }
    }

    public class OutputConsumer : BufferConsumer
    {
        public OutputConsumer(AudioEngine engine, int audioBufferSize,
            int slot) : base(engine, audioBufferSize, slot, AudioEngineAddOutputConsumer){}

        protected override void NativeDispose()
        {
            AudioEngineRemoveOutputConsumer(NativeHandle);
        }
    }

    public class MixdownConsumer : BufferConsumer
    {
        /// <summary>
        /// The lambda drops the slot argument because the native mixdown registration takes only
        /// the engine and buffer handles.
        /// </summary>
        public MixdownConsumer(AudioEngine engine, int audioBufferSize,
            int slot) : base(engine, audioBufferSize, slot, (buffer, bufferHandle, count) => AudioEngineAddMixdownConsumer(buffer, bufferHandle)){}

        protected override void NativeDispose()
        {
            AudioEngineRemoveMixdownConsumer(NativeHandle);
        }
    }
    
    
    private readonly AudioClips clips;
    
    private readonly ReactiveProperty<AudioDeviceRunState> inputState;
    private readonly ReactiveProperty<AudioDeviceRunState> outputState;
    private readonly ReactiveProperty<AudioDeviceInfo> selectedDevices;

    private readonly CompositeDisposable disposables = new CompositeDisposable();

    [Preserve]
    public AudioEngine() : base(Create())
    {
        Instance = this;
        
        clips = new AudioClips(this);
        
        // Sends a fixed output limiter setup to the native engine: threshold -0.1 dB, 1 ms attack,
        // 10 ms release.
        AudioEngineApplyOutputLimiterSettings(
            NativeHandle,
            new DynamicsSettings { thresholdDB = -0.1f, attackMs = 1f, releaseMs = 10f });

        // Each reactive property starts without a value (HasValue false) and is updated on the
        // main thread from the JSON values the native side reports; several methods below check
        // HasValue before reading Value.
        inputState = new ReactiveProperty<AudioDeviceRunState>(
          NativeObservable.ForJsonSerializable<AudioDeviceRunState>(callbacks => AudioEngineInputState(NativeHandle, callbacks))
            .ObserveOnMainThread());

        outputState = new ReactiveProperty<AudioDeviceRunState>(
            NativeObservable.ForJsonSerializable<AudioDeviceRunState>(callbacks => AudioEngineOutputState(NativeHandle, callbacks))
                .ObserveOnMainThread());

        selectedDevices = new ReactiveProperty<AudioDeviceInfo>(
            NativeObservable.ForJsonSerializable<AudioDeviceInfo>(callbacks => AudioEngineSelectedDevices(NativeHandle, callbacks))
                .ObserveOnMainThread());
    }

    private static UIntPtr Create()
    {
        if (Instance != null)
        {
            throw new InvalidOperationException("Trying to double-initialize AudioEngine");
        }
        
        return AudioEngineInit();
    }

    protected override void NativeDispose()
    {
        AudioEngineDestroy(NativeHandle);
    }

    protected override void ManagedDispose()
    {
        // The reactive properties are disposed first, then clips; clearing Instance last lets
        // EnsureInstance build a fresh engine afterwards.
        inputState.Dispose();
        outputState.Dispose();
        selectedDevices.Dispose();

        disposables.Dispose();
        
        clips.Dispose();
        Instance = null;
    }

    /// <summary>
    /// If ignoreSettings is true and output is not running, it starts with defaults. If
    /// ignoreSettings is false and either side is not running, it starts from the settings string.
    /// Otherwise it completes at once with a unit. A state that has not been reported yet counts as
    /// not running. For example, ignoreSettings false with output running and input never reported
    /// still restarts from settings.
    /// </summary>
    public IObservable<Unit> Initialize(string settings, bool ignoreSettings)
    {
        bool outputNotRunning = !(outputState.HasValue && outputState.Value.Running);
        if (ignoreSettings && outputNotRunning)
        {
            return StartWithDefaults(false);
        }
        
        {
            bool inputNotRunning = !(inputState.HasValue && inputState.Value.Running);
            if (!ignoreSettings && (outputNotRunning || inputNotRunning))
            {
                return StartFromSettingsString(settings);
            }
        }
        return Observable.ReturnUnit();

    }

    public IObservable<Unit> StartFromSettingsString(string settings)
    {
        // The settings string is encoded to a byte array with NativeString.Encode for the LPArray
        // marshalling; results are moved onto the main thread.
        return NativeObservable.ForUnit(callbacks =>
            AudioEngineStartFromSettingsString(NativeHandle, callbacks, NativeString.Encode(settings)))
                .ObserveOnMainThread();
    }
    
    public IObservable<string> GetSettingsString()
    {
        return NativeObservable.ForString(callbacks => AudioEngineGetSettingsString(NativeHandle, callbacks))
            .ObserveOnMainThread();
    }
    
    public NativeAudioClip LoadClip(string path)
    {
        return clips.Add(path);
    }
    
    /// <summary>
    /// Only the downloaded bytes are used, so this behaves like the byte array overload.
    /// </summary>
    public NativeAudioClip LoadClip(WWW www)
    {
        return clips.Add(www.bytes);
    }
    
    public NativeAudioClip LoadClip(byte[] bytes)
    {
        return clips.Add(bytes);
    }

    public DSPTime PreviousInputProcessTime()
    {
        // The native tick count from the most recent input processing pass is converted with
        // DSPTime.FromNativeTicks; the output version below works the same way.
        return DSPTime.FromNativeTicks(AudioEnginePreviousInputProcessTime(NativeHandle));
    }

    public DSPTime PreviousOutputProcessTime()
    {
        return DSPTime.FromNativeTicks(AudioEnginePreviousOutputProcessTime(NativeHandle));
    }

    /// <summary>
    /// Unlike the cached flags in this class, reads and writes go straight to the native engine
    /// every time.
    /// </summary>
    public float MasterVolume {
        get { return AudioEngineGetMasterVolume(NativeHandle); }
        set { AudioEngineSetMasterVolume(NativeHandle, value); }
    }

    /// <summary>
    /// The getter returns the last value set here, which is false before any write; it never reads
    /// the state back from the native engine.
    /// </summary>
    bool inputMonitoringEnabled;
    public bool InputMonitoringEnabled {
        get {
            return inputMonitoringEnabled;
        }
        set {
            inputMonitoringEnabled = value;
            AudioEngineEnableInputMonitoring(NativeHandle, value);
        }
    }

    public BufferProducer AddProducer(int audioBufferSize)
    {
        return new BufferProducer(this, audioBufferSize);
    }
    
    /// <summary>
    /// Consumers added here take input audio from the given slot; AddOutputConsumer uses a
    /// different native registration for output audio, and the mixdown version ignores slot and
    /// always passes 0.
    /// </summary>
    public BufferConsumer AddConsumer(int audioBufferSize, int slot = 0)
    {
        return new InputConsumer(this, audioBufferSize, slot);
    }
    
    public BufferConsumer AddMixdownConsumer(int audioBufferSize)
    {
        return new MixdownConsumer(this, audioBufferSize, 0);
    }
    
    public BufferConsumer AddOutputConsumer(int audioBufferSize, int slot = 0)
    {
        return new OutputConsumer(this, audioBufferSize, slot);
    }
    
    public float InputLevel()
    {
        return AudioEngineGetInputLevel(NativeHandle);
    }
    
    public IReadOnlyReactiveProperty<AudioDeviceRunState> InputState
    {
        get { return inputState; }
    }

    public IReadOnlyReactiveProperty<AudioDeviceRunState> OutputState
    {
        get {
            return outputState; }
    }

    public IReadOnlyReactiveProperty<AudioDeviceInfo> SelectedDevices
    {
        get { return selectedDevices; }
    }

    /// <summary>
    /// CombineLatest emits only once both states have a value, and it yields true while either
    /// device is running. DistinctUntilChanged drops repeated values, and ThrottleFrame(1) waits
    /// one frame, so flips within a single frame collapse to the last value.
    /// </summary>
    public IObservable<bool> Running
    {
        get
        {
            return InputState.CombineLatest(OutputState, (inputServer, outputServer)=> inputServer.Running || outputServer.Running)
                .DistinctUntilChanged()
                .ThrottleFrame(1);
        }
    }

    public IObservable<AudioDeviceTypeInfo> GetDeviceTypes()
    {
        return NativeObservable.ForJsonSerializable<AudioDeviceTypeInfo>(callbacks => AudioEngineDeviceTypes(NativeHandle, callbacks))
            .ObserveOnMainThread();
    }
    
    /// <summary>
    /// Returns an empty string until the native side has reported selected devices;
    /// SelectedOutputDevice follows the same rule.
    /// </summary>
    public string SelectedInputDevice()
    {
        return SelectedDevices.HasValue ? SelectedDevices.Value.InputDevice : string.Empty;
    }

    public string SelectedOutputDevice()
    {
        return SelectedDevices.HasValue ? SelectedDevices.Value.OutputDevice : string.Empty;
    }

    /// <summary>
    /// A missing input state counts as not running.
    /// </summary>
    public bool CheckInput()
    {
        return InputState.HasValue && InputState.Value.Running;
    }

    /// <summary>
    /// All three strings are encoded the same way as in StartFromSettingsString and sent in one
    /// native call that reports completion as a unit.
    /// </summary>
    public IObservable<Unit> SelectDevices(string inputDeviceName, string outputDeviceName, string settings)
    {
        return NativeObservable.ForUnit(callbacks =>
            AudioEngineSelectDevices(NativeHandle, callbacks, NativeString.Encode(inputDeviceName), 
                NativeString.Encode(outputDeviceName), NativeString.Encode(settings)))

                .ObserveOnMainThread();
    }
    
    public IObservable<Unit> StartWithDefaults(bool onlyDefaultDevices)
    {
        return NativeObservable.ForUnit(callbacks => AudioEngineStartWithDefaults(NativeHandle, callbacks, onlyDefaultDevices))
            .ObserveOnMainThread();
    }
    
    /// <summary>
    /// Requires a selected devices report, and also an input state when reusePreviouslyUsedInput is
    /// set; otherwise it throws synchronously, before any observable is returned.
    /// </summary>
    public IObservable<Unit> Start(string inputName, int? bufferSize = null, bool reusePreviouslyUsedInput = false)
    {
        if (!SelectedDevices.HasValue)
        {
            throw new Exception("Select devices before starting AudioEngine!");
        }

        if (reusePreviouslyUsedInput)
        {
            if (!InputState.HasValue)
            {
                throw new Exception("You can't use the old input channel if the engine is not running");
            }

            // The inputName argument is replaced by the first selected input channel name taken
            // from the current input state.
            inputName = InputState.Value.FirstSelectedInputChannelName(SelectedDevices.Value);
        }

        // Builds one flag per input channel name, 1 for a match and 0 otherwise. For example,
        // inputs ["In 1","In 2","In 3"] with inputName "In 2" give [0,1,0] and count 3. A name
        // that matches nothing gives all zeros, and duplicate names are all flagged.
        var inputMapping = SelectedDevices.Value.Inputs.Select(name => name == inputName ? (byte)1: (byte)0).ToArray();
        // A null bufferSize falls back to the default buffer size reported with the selected
        // devices.
        var finalBufferSize = bufferSize.HasValue ? bufferSize.Value : SelectedDevices.Value.DefaultBufferSize;
        
        return NativeObservable.ForUnit(callbacks => AudioEngineStart(NativeHandle, callbacks, finalBufferSize,
                inputMapping, inputMapping.Length))
            .ObserveOnMainThread();
    }

    /// <summary>
    /// Stop, Pause and Resume all follow the same pattern: one native call taking the callbacks,
    /// with completion delivered on the main thread.
    /// </summary>
    public IObservable<Unit> Stop()
    {
        return NativeObservable.ForUnit(callbacks => AudioEngineStop(NativeHandle, callbacks))
            .ObserveOnMainThread();
    }

    public IObservable<Unit> Pause()
    {
        return NativeObservable.ForUnit(callbacks => AudioEnginePause(NativeHandle, callbacks))
            .ObserveOnMainThread();
    }

    public IObservable<Unit> Resume()
    {
        return NativeObservable.ForUnit(callbacks => AudioEngineResume(NativeHandle, callbacks))
            .ObserveOnMainThread();
    }

    /// <summary>
    /// Calls straight into the native engine with no callbacks, so it returns nothing to observe;
    /// any effect would appear through the state properties.
    /// </summary>
    public void SimulateFailure()
    {
        AudioEngineSimulateFailure(NativeHandle);
    }
}
