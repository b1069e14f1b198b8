/*
 * Piano version of the mixer, with a single volume knob tied both ways to
 * MixerConfiguration.Volume.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller used to extend/override MixerBase functionalities.
/// </summary>
public class PianoMixer : MixerBase
{
    #region Private Serialized Fields

    [SerializeField]
    [Header("Knobs")]
    private MixerKnob volumeKnob;

    #endregion

    #region Property Getters Overrides
    
    public override Slider VolumeSlider { get { return volumeKnob.Slider; } }

    #endregion

    #region MonoBehaviour Methods

    private void Start()
    {
        InstrumentMixerAnalytics.InstrumentMixerOpened();
        volumeKnob.Slider.onValueChanged.AddListener(x => MixerConfiguration.Volume.Value = OnSliderChanged(volumeKnob.Slider));
        
        InitializeKnobValues();
        // Configuration changes to volume update the knob for as long as this object lives.
        MixerConfiguration.Volume.Subscribe(volumeKnob.UpdateValue).AddTo(this);
    }

    public override void InitializeKnobValues()
    {
        if (volumeKnob.Slider != null)
        {
            volumeKnob.UpdateValue(MixerConfiguration.Volume.Value);
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Unlike the base, moving the knob only reports effect audibility: it does not unmute, recolor
    /// or touch effect presets.
    /// </summary>
    public override float OnSliderChanged(Slider slider)
    {
        AnalyticsEffectsEnabled(slider, slider.value > 0);
        return slider.value;
    }

    #endregion

}
