using System.Collections.Generic;
using UniRx;

/// <summary>
/// Says whether MIDI input is in use: the platform supports MIDI and at least one MIDI device is
/// connected. MidiEnabled starts false and gives a value each time the device list changes
/// (repeats included; callers that react only to changes add DistinctUntilChanged).
/// </summary>
public class MidiFeaturesService
{
    static readonly bool PlatformSupportsMidi = MidiDeviceManager.SupportsMidi;

    readonly BehaviorSubject<bool> midiEnabled = new BehaviorSubject<bool>(false);

    public MidiFeaturesService(MidiDeviceManager midiDeviceManager)
    {
        midiDeviceManager.Devices.Select(HasDevices).Subscribe(midiEnabled);
    }

    public IObservable<bool> MidiEnabled
    {
        get { return midiEnabled; }
    }

    static bool HasDevices(List<string> devices)
    {
        return PlatformSupportsMidi && devices.Count > 0;
    }
}
