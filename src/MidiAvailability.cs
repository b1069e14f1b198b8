/*
 * Publishes whether MIDI input can be used. The profile's instrument, the presence of any MIDI
 * device and an allowed flag set from outside are combined with static platform support, and
 * midiEnabled emits only when the result changes.
 */
using System.Collections.Generic;
using UniRx;

public class MidiAvailability
{
    /// <summary>
    /// Seeded with the current instrument so that CombineLatest has a first value before the
    /// profile stream emits.
    /// </summary>
    private readonly BehaviorSubject<bool> instrumentSupportsMidi = new BehaviorSubject<bool>(MidiInstruments.Contains(ProfileManager.CurrentInstrument));
    private readonly BehaviorSubject<bool> midiAllowed = new BehaviorSubject<bool>(true);
    public readonly BehaviorSubject<bool> midiEnabled = new BehaviorSubject<bool>(false);

    public MidiAvailability(MidiDeviceManager midiDeviceManager)
    {
        ProfileManager.ProfileInstrument.Select(IsMidiInstrument).DistinctUntilChanged().Subscribe(instrumentSupportsMidi);
        InstrumentSupportsMidi.CombineLatest(midiDeviceManager.Devices.Select(HasDevices), midiAllowed, CombineMidiEnabled).DistinctUntilChanged().Subscribe(midiEnabled);
    }
    
    private static readonly bool PlatformSupportsMidi = MidiDeviceManager.SupportsMidi;
    private static readonly List<Instrument> MidiInstruments = new List<Instrument> {Instrument.Piano};
    
    public IObservable<bool> InstrumentSupportsMidi { get { return instrumentSupportsMidi; } }
    public IObservable<bool> MidiEnabled { get { return midiEnabled; } }
    
    private static bool IsMidiInstrument(Instrument instrument) { return MidiInstruments.Contains(instrument); }
    private static bool HasDevices(List<string> devices) { return devices.Count > 0; }
    /// <summary>
    /// Example: piano, one device and allowed, on a platform without MIDI support, still gives
    /// false.
    /// </summary>
    private static bool CombineMidiEnabled(bool instrumentSupported, bool hasDevices, bool allowed) { return PlatformSupportsMidi && instrumentSupported && hasDevices && allowed; }


    /// <summary>
    /// midiAllowed starts true, so MIDI stays allowed until this is called with false.
    /// </summary>
    public void SetMidiAllowed(bool allowed) { midiAllowed.OnNext(allowed); }
}
