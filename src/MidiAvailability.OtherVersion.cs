/*
 * Tracks whether MIDI input should be on: midiEnabled is true only when the platform supports
 * MIDI, the current instrument is in InstrumentsWithMidi, at least one device is listed and
 * isNotVoiceMuted holds. Instrument changes feed instrumentSupportsMidi, and once every source has
 * emitted, CombineLatest recomputes on each new value, with DistinctUntilChanged passing on only
 * real changes.
 */
using System.Collections.Generic;
using UniRx;

public class MidiAvailability
{
	static readonly bool PlatformSupportsMidi = MidiDeviceManager.SupportsMidi;
	static readonly List<Instrument> InstrumentsWithMidi = new List<Instrument> { Instrument.Piano };

	readonly BehaviorSubject<bool> instrumentSupportsMidi = new BehaviorSubject<bool>(InstrumentsWithMidi.Contains(ProfileManager.CurrentInstrument));
	readonly BehaviorSubject<bool> isNotVoiceMuted = new BehaviorSubject<bool>(true);

	public readonly BehaviorSubject<bool> midiEnabled = new BehaviorSubject<bool>(false);

	public MidiAvailability(MidiDeviceManager midiDeviceManager)
	{
		ProfileManager.ProfileInstrument.Select(instrument => InstrumentsWithMidi.Contains(instrument)).DistinctUntilChanged().Subscribe(instrumentSupportsMidi);

		Observable.CombineLatest(
				InstrumentSupportsMidi,
				midiDeviceManager.Devices.Select(list => list.Count > 0),
				isNotVoiceMuted,
				MidiIsEnabled
			)
			.DistinctUntilChanged()
			.Subscribe(midiEnabled);
	}

	public IObservable<bool> InstrumentSupportsMidi => instrumentSupportsMidi;
	public IObservable<bool> MidiEnabled => midiEnabled;

	public void SetIsNotVoiceMuted(bool value)
	{
		isNotVoiceMuted.OnNext(value);
	}

	/// <summary>
	/// Gets its three flags in CombineLatest order; PlatformSupportsMidi is fixed once, during type
	/// initialization.
	/// </summary>
	static bool MidiIsEnabled(bool instrumentSupportsMidi, bool hasDevices, bool someOtherToggle)
	{
		return PlatformSupportsMidi && instrumentSupportsMidi && hasDevices && someOtherToggle;
	}
}
