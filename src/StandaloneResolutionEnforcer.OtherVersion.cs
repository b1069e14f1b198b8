/*
 * Keeps the windowed player at least 800x600 with an aspect ratio between 4:3 and 2.2:1, checking
 * the window each frame and resizing it when needed; fullscreen is left alone.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Utilities;

public class StandaloneResolutionEnforcer : MonoBehaviour
{
    private const int MinWidth = 800;
    private const int MinHeight = 600;
    private const float MinimumAspectRatio = 4f / 3f; // Minimum aspect ratio (4:3)
    private const float MaximumAspectRatio = 2.2f; // MaximumAspectRatio (2.2:1)
    private const int ResolutionDifferenceTolerance = 5; // Minimum difference between resolutions to change (Windows applying resolution causes issues otherwise)
    
    /// <summary>
    /// Last enforced size. It starts at zero, so the first windowed frame is always checked, and it
    /// holds the adjusted size rather than the raw one.
    /// </summary>
    private int previousWidth, previousHeight;

    private void Update()
    {
        if (Screen.fullScreen)
        {
            return;
        }

        var currentWidth = Screen.width;
        var currentHeight = Screen.height;

        // If the resolution difference is minimal, don't force change.
        if (System.Math.Abs(previousWidth - currentWidth) <= ResolutionDifferenceTolerance &&
            System.Math.Abs(previousHeight - currentHeight) <= ResolutionDifferenceTolerance)
        {
            return;
        }
        
        if (currentWidth < MinWidth)
        {
            currentWidth = MinWidth;
        }

        if (currentHeight < MinHeight)
        {
            currentHeight = MinHeight;
        }

        var currentAspectRatio = currentWidth / (float) currentHeight;
        
        // Fix aspect ratios below MinimumAspectRatio by setting the correct width
        if (currentAspectRatio < MinimumAspectRatio)
        {
            // Too narrow: 800x700 gives 1.14, so the width becomes ceil(700 × 4/3) = 934.
            currentWidth = (int) System.Math.Ceiling(currentHeight * MinimumAspectRatio);
        }
        else if (currentAspectRatio > MaximumAspectRatio)
        {
            // Too wide: 2000x800 gives 2.5, so the height becomes ceil(2000 / 2.2) = 910.
            currentHeight = (int) System.Math.Ceiling(currentWidth / MaximumAspectRatio);
        }

        previousWidth = currentWidth;
        previousHeight = currentHeight;

        if (Screen.width != currentWidth || Screen.height != currentHeight)
        {
            Screen.SetResolution(currentWidth, currentHeight, false);
        }
    }
}
