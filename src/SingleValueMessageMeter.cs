/*
 * Implements the meter on UI objects: text goes to a label and the normalized value to a circle
 * sprite's fill.
 */
using UnityEngine;

public class SingleValueMessageMeter : IMessageMeter
{
    /// <summary>
    /// Visibility is set by activating or deactivating this root object.
    /// </summary>
    private GameObject meterRoot;
    private UILabel label;
    private UISprite circle;

    public SingleValueMessageMeter(GameObject meterRoot, UILabel label, UISprite circle)
    {
        this.meterRoot = meterRoot;
        this.label     = label; 
        this.circle    = circle;
    }

    public void SetLabel(string text)
    {
        label.text = text;
    }

    public void SetNormalizedDifficulty(float meterValue)
    {
        circle.fillAmount = meterValue;
    }

    public void SetMeterVisibility(bool isVisible)
    {
        meterRoot.SetActive(isVisible);
    }
}
