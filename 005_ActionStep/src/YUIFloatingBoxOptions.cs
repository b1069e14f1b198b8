using System;

/// <summary>
/// How a floating box (annotation, bubble) behaves; the flags combine.
/// </summary>
[Flags]
public enum YUIFloatingBoxOptions
{
    None = 0,
    /// <summary>Shown as soon as it is made.</summary>
    ShowOnStart = 1,
    /// <summary>Stays up instead of closing by itself.</summary>
    Sticky = 2,
    /// <summary>Plays the animation pointing at its anchor.</summary>
    PlayPointingAnimation = 4,
    /// <summary>Its content may grow past the box.</summary>
    AllowContentOverflow = 8,
    /// <summary>Not pushed back inside the viewport.</summary>
    IgnoreViewportOverflow = 16,
}
