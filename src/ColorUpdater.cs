using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates the transitions of score representation colors when a new color is picked.
/// Does so by applying each intermediate color between the start and target colors to
/// the objects in a defined list (colorSettables).
/// </summary>
public class ColorUpdater : MonoBehaviour
{
    /// <summary>
    /// A value of 1 means the fade is complete. UpdateColors resets it to 0.
    /// </summary>
    private float colorFade = 1;
    private float nextApplicableColorFade = 1;

    /// <summary>
    /// How many units are used to trigger the updating of intermediate colors.
    /// Each time the amount of units is reached, a new intermediate color is applied.
    /// </summary>
    public float updateStep;

    private Color targetColor;
    private Color startColor;
    private Color lastSetColor;
    public float speed = 6;

    public List<IColorSettable> colorSettables = new List<IColorSettable>();

    public event System.EventHandler OnFadeEnded;

    void Update()
    {
        // With speed 6 a full transition takes about 1/6 s, whatever updateStep is.
        colorFade += Time.smoothDeltaTime * speed;

        if (colorFade >= 1)
        {
            // The last frame applies the exact target, so the final colour does not depend on
            // frame timing.
            SetColorForObjects(colorSettables, targetColor);
            lastSetColor = targetColor;
            enabled = false;
            // fade complete
            if (OnFadeEnded != null)
                OnFadeEnded(this, System.EventArgs.Empty);
        }
        else if (colorFade > nextApplicableColorFade)
        {
            // Intermediate colours are applied only after colorFade passes the threshold, so
            // updateStep limits how often SetColor runs. Example: 0.1 gives about ten updates, and
            // 0 gives one per frame. Interpolating through Color32 rounds channels to 256 steps.
            Color currentColor = Color32.Lerp(startColor, targetColor, colorFade);
            SetColorForObjects(colorSettables, currentColor);
            lastSetColor = currentColor;
            nextApplicableColorFade = colorFade + updateStep;
        }
    }

    /// <summary>
    /// Animates from the last set color into the given color.
    /// </summary>
    public void UpdateColors(Color color)
    {
        // Until a first fade finishes, lastSetColor is the default Color, which is transparent
        // black.
        UpdateColors(color, lastSetColor);
    }

    /// <summary>
    /// Animates from startColor into targetColor.
    /// </summary>
    public void UpdateColors(Color targetColor, Color startColor)
    {
        this.startColor = startColor;
        this.targetColor = targetColor;
        colorFade = 0;
        // A threshold of 0 makes the first frame apply an intermediate colour.
        nextApplicableColorFade = 0;
        enabled = true;
    }

    public static void SetColorForObjects(IList<IColorSettable> colorSettables, Color color)
    {
        // The count is read once, so the list must not change while colours are applied.
        int colorSettablesCount = colorSettables.Count;
        for (int i = 0; i < colorSettablesCount; i++)
        {
            colorSettables[i].SetColor(color);
        }
    }
}
