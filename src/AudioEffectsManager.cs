/*
 * Keeps one set of native audio effects alive for the current instrument and routes selection and
 * parameter changes to them. InitGuitarEffects or InitVoiceEffects fills the static effects map,
 * keyed by effect class, and first disposes the other instrument's set. Uninitialize disposes the
 * effects and turns off input monitoring on the engine. The Enable methods look an effect up by
 * type, call its native enable and record it in selectedEffect. Volume, SetInputGain and
 * SetNoiseFloor fan out to every effect in the map, and each effect class wraps a native handle
 * created from the engine's handle.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

public static class AudioEffectsManager
{
    /// <summary>
    /// Set by the Init methods and cleared by Uninitialize. Together with
    /// EffectsInitializedForInstrumentType it lets a repeated Init call for the same instrument
    /// return without rebuilding anything.
    /// </summary>
    public static bool Initialized;
    public static Instrument EffectsInitializedForInstrumentType = Instrument.None;
    /// <summary>
    /// Keyed by the concrete effect class, so selectors and setters can find an effect with typeof
    /// and cast it back. Add throws on a duplicate key, so the map holds at most one instance per
    /// class, which is why the Init methods clear it before adding.
    /// </summary>
    private static readonly Dictionary<Type, FXAdapter> effects = new Dictionary<Type, FXAdapter>();

    private enum AudioEffects
    {
        None,
        Feedthrough,
        TubeAmp,
        FeedthroughReverb,
    }

    /// <summary>
    /// The last effect whose native Enable was called, so a repeat call without force skips the
    /// native call. The Init methods reset it to None, so the first selection after a rebuild
    /// always reaches the native side.
    /// </summary>
    private static AudioEffects selectedEffect = AudioEffects.None;

    public static void Uninitialize()
    {
        // Skipped when there is no engine instance, so teardown still disposes the effects and
        // resets the flags.
        if(AudioEngine.Instance != null) {
            AudioEngine.Instance.InputMonitoringEnabled = false;
        }

        // The effects are disposed before the map is cleared, so their native instances are
        // released before the wrappers are dropped; selectedEffect is left as is here because the
        // Init methods reset it.
        foreach(var effect in effects.Values) {
            effect.Dispose();
        }

        effects.Clear();

        Initialized = false;
        EffectsInitializedForInstrumentType = Instrument.None;
    }

    /// <summary>
    /// The last value written through Volume; the getter returns it without asking the native
    /// effects.
    /// </summary>
    static float volume;
    public static float Volume {
        set {
            // Only effects in the map at this moment receive the value; effects created by a later
            // Init call don't get it from here.
            foreach(var effect in effects.Values) {
                effect.Volume = value;
            }

            volume = value;
        }

        get {
            return volume;
        }
    }
    #region Initialization
    /// <summary>Init tube amp if not already initialized</summary>
    public static void InitGuitarEffects()
    {
        // Returns without change when there is no engine, since every effect needs the engine's
        // native handle, or when guitar effects are already set up, so repeated calls cost
        // nothing.
        if(AudioEngine.Instance == null || (Initialized && EffectsInitializedForInstrumentType == Instrument.Guitar)) {
            return;
        }

        // Switching from voice to guitar disposes the voice effects before the new native
        // instances are created.
        if(Initialized && EffectsInitializedForInstrumentType != Instrument.Guitar) {
            Uninitialize();
        }

        effects.Clear();
        // The guitar set holds TubeAmp and Feedthrough only, so reverb preset calls do nothing and
        // EnableFeedthroughReverb just logs a warning.
        effects.Add(typeof(TubeAmp), new TubeAmp(AudioEngine.Instance));
        effects.Add(typeof(Feedthrough), new Feedthrough(AudioEngine.Instance));

        selectedEffect = AudioEffects.None;

        Initialized = true;
        EffectsInitializedForInstrumentType = Instrument.Guitar;
    }

    /// <summary>
    /// Same flow as InitGuitarEffects, but the voice set holds only FeedthroughReverb, so selecting
    /// the tube amp only warns and the tube amp setters throw KeyNotFoundException.
    /// </summary>
    public static void InitVoiceEffects()
    {
        if(AudioEngine.Instance == null || (Initialized && EffectsInitializedForInstrumentType == Instrument.Voice)) {
            return;
        }

        if(Initialized && EffectsInitializedForInstrumentType != Instrument.Voice) {
            Uninitialize();
        }

        effects.Clear();
        effects.Add(typeof(FeedthroughReverb), new FeedthroughReverb(AudioEngine.Instance));

        selectedEffect = AudioEffects.None;

        Initialized = true;
        EffectsInitializedForInstrumentType = Instrument.Voice;
    }
    #endregion

    #region Effect Selectors
    /// <summary>
    /// With force set, the native enable runs again even when the tube amp is already selected.
    /// Without guitar effects it only logs a warning and leaves selectedEffect unchanged.
    /// </summary>
    public static void EnableTubeAmp(bool force = false)
    {
        // do not re-enable if currently selected
        if(selectedEffect == AudioEffects.TubeAmp && !force) {
            return;
        }

        if(effects.ContainsKey(typeof(TubeAmp))) {
            var ampl = (TubeAmp) effects[typeof(TubeAmp)];
            ampl.Enable();
            selectedEffect = AudioEffects.TubeAmp;
        } else {
            Debug.LogWarning("Calling EnableTubeAmp, but TubeAmp not found from initialized effects.");
        }
    }

    /// <summary>
    /// Same pattern as EnableTubeAmp, for Feedthrough, which is only in the guitar set.
    /// </summary>
    public static void EnableFeedthrough(bool force = false)
    {
        // do not re-enable if currently selected
        if(selectedEffect == AudioEffects.Feedthrough && !force) {
            return;
        }

        if(effects.ContainsKey(typeof(Feedthrough))) {
            var feedthrough = (Feedthrough) effects[typeof(Feedthrough)];
            feedthrough.Enable();
            selectedEffect = AudioEffects.Feedthrough;
        } else {
            Debug.LogWarning("Calling EnableFeedthrough, but Feedthrough not found from initialized effects.");
        }
    }

    /// <summary>
    /// Same pattern as EnableTubeAmp, for FeedthroughReverb, which is only in the voice set.
    /// </summary>
    public static void EnableFeedthroughReverb(bool force = false)
    {
        // do not re-enable if currently selected
        if(selectedEffect == AudioEffects.FeedthroughReverb && !force) {
            return;
        }

        if(effects.ContainsKey(typeof(FeedthroughReverb))) {
            var feedthroughReverb = (FeedthroughReverb) effects[typeof(FeedthroughReverb)];
            feedthroughReverb.Enable();
            selectedEffect = AudioEffects.FeedthroughReverb;
        } else {
            Debug.LogWarning("Calling EnableFeedthroughReverb, but FeedthroughReverb not found from initialized effects.");
        }
    }
    #endregion

    #region Effect Paramaters
    /// <summary>
    /// Applies the multiplier to every effect in the map, whichever one is selected. Nothing is
    /// stored here, so a map rebuilt later does not get the value.
    /// </summary>
    public static void SetInputGain(float multiplier)
    {
        foreach(var effect in effects.Values) {
            effect.SetVolumeMultiplier(multiplier);
        }
    }

    /// <summary>
    /// Same fan-out as SetInputGain, for the noise floor level.
    /// </summary>
    public static void SetNoiseFloor(float level)
    {
        foreach(var effect in effects.Values) {
            effect.SetNoiseFloor(level);
        }
    }

    // Tube Amp
    public static float Gain {
        // These tube amp setters index the map directly, so InitGuitarEffects must have run first;
        // otherwise they throw KeyNotFoundException instead of warning.
        set {((TubeAmp)effects[typeof(TubeAmp)]).Gain = value;}
    }

    public static float TubeAmplifierLPFreq {
        set {((TubeAmp)effects[typeof(TubeAmp)]).LPFreq = value;}
    }

    public static float TubeAmplifierHPFreq {
        set {((TubeAmp)effects[typeof(TubeAmp)]).HPFreq = value;}
    }

    // Feedthrough reverb
    public static void SetReverbPreset(FeedthroughReverb.PresetId preset) {
        // Does nothing when the reverb is absent, as in the guitar set.
        if (effects.ContainsKey(typeof(FeedthroughReverb)))
        {
            var feedthroughReverb = (FeedthroughReverb)effects[typeof(FeedthroughReverb)];
            feedthroughReverb.SetPreset(preset);
        }
    }

    public static FeedthroughReverb.PresetId GetReverbPreset()
    {
        if (effects.ContainsKey(typeof(FeedthroughReverb)))
        {
            var feedthroughReverb = (FeedthroughReverb)effects[typeof(FeedthroughReverb)];
            return feedthroughReverb.CurrentPreset;
        }
        // None here means either that there is no reverb or that its preset is None.
        return FeedthroughReverb.PresetId.None;
    }
    #endregion

    #region Effect Classes
    /// <summary>
    /// Common base for the effects in the map. It ties each effect to a handle-owning NativeWrapper
    /// and declares the three operations the manager sends to every effect; selection and the other
    /// settings stay on the concrete classes.
    /// </summary>
    public abstract class FXAdapter : NativeWrapper
    {
        public FXAdapter(UIntPtr handle) : base(handle) {
        }

        public abstract void SetVolumeMultiplier(float multiplier);
        public abstract void SetNoiseFloor(float level);

        public abstract float Volume
        {
            set;
        }
    }

    private class TubeAmp : FXAdapter
    {
        /// <summary>
        /// Creates the native tube amp from the engine's handle. NativeWrapper keeps the returned
        /// handle, and NativeDispose frees it with TubeAmpDestroy.
        /// </summary>
        [DllImport("PrivarenDSP")] private static extern UIntPtr TubeAmpInit(UIntPtr engine);
        [DllImport("PrivarenDSP")] private static extern void EnableTubeAmp(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpDestroy(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpSetVolume(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpSetGain(UIntPtr instance, float gain);
        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void TubeAmpSetHPFreq(UIntPtr instance, float frequency);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpSetLPFreq(UIntPtr instance, float frequency);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpSetVolumeMultiplier(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void TubeAmpSetNoiseFloor(UIntPtr instance, float level);

        public TubeAmp(AudioEngine engine) : base(TubeAmpInit(engine.NativeHandle))
        {
        }
        protected override void NativeDispose()
        {
            TubeAmpDestroy(NativeHandle);
        }

        public void Enable()
        {
            EnableTubeAmp(NativeHandle);
        }

        public override void SetVolumeMultiplier(float multiplier)
        {
            TubeAmpSetVolumeMultiplier(NativeHandle, multiplier);
        }

        public override void SetNoiseFloor(float level)
        {
            TubeAmpSetNoiseFloor(NativeHandle, level);
        }

        public override float Volume
        {
            set {TubeAmpSetVolume(NativeHandle, value);}
        }

        /// <summary>
        /// Gain, HPFreq and LPFreq are setters only: values go straight to the native instance and
        /// are not kept, so nothing can be read back.
        /// </summary>
        public float Gain
        {
            set {TubeAmpSetGain(NativeHandle, value);}
        }

        public float HPFreq
        {
            set {TubeAmpSetHPFreq(NativeHandle, value);}
        }

        public float LPFreq
        {
            set {TubeAmpSetLPFreq(NativeHandle, value);}
        }
    }

    /// <summary>
    /// Works like TubeAmp with no extra parameters: FeedthroughInit creates the native instance and
    /// FeedthroughDestroy frees it.
    /// </summary>
    private class Feedthrough : FXAdapter
    {
        [DllImport("PrivarenDSP")] private static extern UIntPtr FeedthroughInit(UIntPtr engine);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughDestroy(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void EnableFeedthrough(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughSetVolume(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughSetVolumeMultiplier(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughSetNoiseFloor(UIntPtr instance, float level);

        public Feedthrough(AudioEngine engine) : base(FeedthroughInit(engine.NativeHandle))
        {
        }
        protected override void NativeDispose()
        {
            FeedthroughDestroy(NativeHandle);
        }

        public void Enable()
        {
            EnableFeedthrough(NativeHandle);
        }

        public override void SetVolumeMultiplier(float multiplier)
        {
            FeedthroughSetVolumeMultiplier(NativeHandle, multiplier);
        }

        public override void SetNoiseFloor(float level)
        {
            FeedthroughSetNoiseFloor(NativeHandle, level);
        }

        public override float Volume
        {
            set { FeedthroughSetVolume(NativeHandle, value); }
        }
    }

    /// <summary>
    /// Public so callers can pass PresetId and Parameters. It keeps a managed copy of the last
    /// Parameters sent, so a preset edits only some fields and then resends the whole struct.
    /// </summary>
    public class FeedthroughReverb : FXAdapter
    {
        public enum PresetId
        {
            None = 0,
            Room = 1,
            Club = 2,
            Arena = 3,
            Cathedral = 4
        }

        /// <summary>
        /// Sequential layout marshals the six floats in declared order when the struct is passed by
        /// value to FeedthroughReverbSetParameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Parameters
        {
            public float RoomSize;
            public float Damping;
            public float WetLevel;
            public float DryLevel;
            public float Width;
            public float FreezeMode;
        };

        Parameters parameters;

        [DllImport("PrivarenDSP")] private static extern UIntPtr FeedthroughReverbInit(UIntPtr engine);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughReverbDestroy(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void EnableFeedthroughReverb(UIntPtr instance);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughReverbSetParameters(UIntPtr instance, Parameters parameters);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughReverbSetVolume(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughReverbSetVolumeMultiplier(UIntPtr instance, float volume);
        [DllImport("PrivarenDSP")] private static extern void FeedthroughReverbSetNoiseFloor(UIntPtr instance, float level);

        public FeedthroughReverb(AudioEngine engine) : base(FeedthroughReverbInit(engine.NativeHandle))
        {
            // No preset changes DryLevel and FreezeMode, so they stay at 1.0 and 0.0 unless
            // SetParameters is called directly. The Club preset is then sent, so a new reverb
            // starts with CurrentPreset Club.
            parameters = new Parameters();
            parameters.DryLevel = 1.0f;
            parameters.FreezeMode = 0.0f;
            SetPreset(PresetId.Club);
        }
        protected override void NativeDispose()
        {
            FeedthroughReverbDestroy(NativeHandle);
        }

        public void Enable()
        {
            EnableFeedthroughReverb(NativeHandle);
        }

        public PresetId CurrentPreset
        {
            get; private set;
        }

        /// <summary>
        /// Each case writes the preset's fields into the stored struct, sends the whole struct and
        /// then records CurrentPreset. A value outside the enum matches no case and changes
        /// nothing.
        /// </summary>
        public void SetPreset(PresetId preset) {
            switch(preset) {
                case PresetId.Room:
                    parameters.WetLevel = 0.4f;
                    parameters.RoomSize = 0.25f;
                    parameters.Damping = 0.82f;
                    parameters.Width = 0.25f;

                    SetParameters(parameters);

                    CurrentPreset = PresetId.Room;

                    break;

                case PresetId.Club:
                    parameters.WetLevel = 0.5f;
                    parameters.RoomSize = 0.5f;
                    parameters.Damping = 0.6f;
                    parameters.Width = 0.5f;

                    SetParameters(parameters);

                    CurrentPreset = PresetId.Club;

                    break;

                case PresetId.Arena:
                    parameters.WetLevel = 0.5f;
                    parameters.RoomSize = 0.75f;
                    parameters.Damping = 0.4f;
                    parameters.Width = 0.75f;

                    SetParameters(parameters);

                    CurrentPreset = PresetId.Arena;

                    break;

                case PresetId.Cathedral:
                    parameters.WetLevel = 0.5f;
                    parameters.RoomSize = 1.0f;
                    parameters.Damping = 0.2f;
                    parameters.Width = 1.0f;

                    SetParameters(parameters);

                    CurrentPreset = PresetId.Cathedral;

                    break;

                // None zeroes only WetLevel; RoomSize, Damping and Width keep the previous
                // preset's values. For example, after Arena the room size stays 0.75 with a wet
                // level of 0.
                case PresetId.None:
                    parameters.WetLevel = 0.0f;

                    SetParameters(parameters);

                    CurrentPreset = PresetId.None;

                    break;
            }
        }

        public override void SetVolumeMultiplier(float multiplier)
        {
            FeedthroughReverbSetVolumeMultiplier(NativeHandle, multiplier);
        }

        public override void SetNoiseFloor(float level)
        {
            FeedthroughReverbSetNoiseFloor(NativeHandle, level);
        }


        public override float Volume
        {
            set { FeedthroughReverbSetVolume(NativeHandle, value); }
        }

        /// <summary>
        /// Replaces the stored copy as well as sending it, so a later SetPreset starts from these
        /// values; CurrentPreset is not updated here.
        /// </summary>
        public void SetParameters(Parameters parameters) {
            this.parameters = parameters;
            FeedthroughReverbSetParameters(NativeHandle, this.parameters);
        }
    }
    #endregion
}
