/*
 * Describes a difficulty meter display, plus an extension that feeds it a raw difficulty value and
 * hides the meter when no estimate exists.
 */
using UnityEngine;

public interface IMessageMeter
{
    void SetLabel(string label);

    void SetNormalizedDifficulty(float meterValue);

    void SetMeterVisibility(bool isVisible);
}

public static class IMessageMeterExtensions
{
    public static void SetValue(this IMessageMeter meter, float value)
    {
        bool hasValue = MusicPieceDifficulty2D.HasEstimate(value);

        // Without an estimate, label and fill keep their old values; only visibility changes.
        if (hasValue)
        {
            meter.SetLabel(MusicPieceDifficulty2D.ToDisplayString(value));
            meter.SetNormalizedDifficulty(MusicPieceDifficulty2D.FloatValue(value));
        }

        meter.SetMeterVisibility(hasValue);
    }
}
