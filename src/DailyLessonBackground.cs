using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Background image for the daily lesson flow.
/// </summary>
public class DailyLessonBackground : Image
{
    /// <summary>
    /// True if the flag has been originally initialized. 
    /// </summary>
    private bool initialized = false;

	/// <summary>
	/// Override <code>Awake()</code> from Unity to initialize the object immediately.
	/// </summary>
	protected override void Awake()
    {
        base.Awake();
        Initialize();
    }

    /// <summary>
    /// Initializes the object.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        // Seeds the fade property from the material's base colour once, so the first fade starts
        // from that colour.
        material.SetColor("_ColorOnRC", material.GetColor("_BaseColor"));
        initialized = true;
    }

	/// <summary>
	/// Fade the color of the background to this one.
	/// </summary>
	/// <param name="color">Final color.</param>
	/// <param name="animate">If set to <c>true</c> fade to the color instead of setting it instantly.</param>
	public void UpdateColor(Color color, bool animate)
    {
        // UpdateColor can run before Awake, for example while the object is inactive; the flag
        // keeps the seeding to a single time.
        Initialize();

        if (animate)
        {
            // Fades over one second.
            material.DOColor(color, "_ColorOnRC", 1.0f);
        }
        else
        {
            material.SetColor("_ColorOnRC", color);
        }
    }
}
