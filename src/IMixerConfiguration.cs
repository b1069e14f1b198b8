using UniRx;

/// <summary>
/// The live mixer levels and the mute state that the mixer panels read and write.
/// </summary>
public interface IMixerConfiguration
{
    ReactiveProperty<bool> Muted { get; }
    ReactiveProperty<float> Volume { get; }
    ReactiveProperty<float> Gain { get; }
    bool EffectsAudible { get; set; }
    bool InputCalibrated { get; }
}
