using DG.Tweening;
using UnityEngine;

/// <summary>
/// Behaviour for the background color.
/// </summary>
public class DailyLessonBackground : UnityEngine.UI.Image
{
#region // Constants

    /// <summary>
    /// Shader property that UpdateColor sets and tweens.
    /// </summary>
    private const string BackgroundColor = "_ColorOnRC";
#endregion
#region // Fields
    /// <summary>
    /// Remembers if initialization has occurred.
    /// </summary>
    private bool initialized = false;
#endregion
#region Pseudo initialization from MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        this.Initialize();
    }
#endregion
#region // Implementation

    /// <summary>
    /// Initializes the background image behaviour.
    /// </summary>
    private void Initialize()
    {
        // Awake and UpdateColor both call this; the flag keeps _BaseColor from being copied again
        // over a colour already set.
        if (this.initialized == true)
        {
            return;
        }

        // Seeds the overlay colour from the material's base colour, so the first tween starts from
        // it.
        this.material.SetColor(BackgroundColor, this.material.GetColor("_BaseColor"));

        this.initialized = true;
    }

    /// <summary>
    /// Sets the background color.
    /// </summary>
    public void UpdateColor(Color newColor, bool animate)
    {
        Initialize();

        // We require a light background color since the DailyLessonBackground uses an overlay shader
        newColor = ColorExtensions.ToHighlightColor(newColor, -0.3f);

        if (animate == true)
        {
            // Tweens over one second. Without animation the colour is set at once.
            this.material.DOColor(newColor, BackgroundColor, 1);
        }
        else
        {
            this.material.SetColor(BackgroundColor, newColor);
        }
    }
#endregion
}
