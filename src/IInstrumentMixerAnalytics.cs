/// <summary>
/// Analytics hooks for the instrument mixer: opening, and closing with its final settings. They
/// also cover feedback loop detection and effect mute states when changed and at song start and
/// end.
/// </summary>
public interface IInstrumentMixerAnalytics
{
	void InstrumentMixerOpened();

	void InstrumentMixerClosed(int selectedButtonID, float leadVolume, bool preEffectMute,
		float distanceFromMic, float proximityPercent);

	void FeedbackLoopDetected();

	void EffectStateChanged(string controllerType, bool preEffectMute);

	void SongStartedEffectsState(string controllerType, bool mute);

	void SongEndedEffectsState(string controllerType, bool mute);
}
