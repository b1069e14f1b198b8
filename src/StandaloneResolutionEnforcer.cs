/*
 * Keeps a windowed standalone player at least 800 by 600 with an aspect ratio between 4:3 and
 * 11:5. It checks each frame and resizes only when the window size has changed since the last
 * check.
 */
using System;
using UnityEngine;

public class StandaloneResolutionEnforcer : MonoBehaviour
{
    private const int MinWidth = 800;
    private const int MinHeight = 600;

    private const float MinimumAspectRatio = 4f / 3f;
    private const float MaximumAspectRatio = 11f / 5f;

    private int previousWidth;
    private int previousHeight;

    private void Update()
    {
        if (Screen.fullScreen)
        {
            return;
        }

        var newWidth = Screen.width;
        var newHeight = Screen.height;

        if (previousWidth == newWidth && previousHeight == newHeight)
        {
            return; //no change
        }

        if (newWidth < MinWidth)
        {
            newWidth = MinWidth;
        }

        if (newHeight < MinHeight)
        {
            newHeight = MinHeight;
        }

        var aspectRatio = (float) newWidth / newHeight;
        if (aspectRatio < MinimumAspectRatio)
        {
            // Too narrow: the width is widened to fit. For example, 800 by 800 has a ratio of 1,
            // so the width becomes ceil(1066.67) = 1067.
            newWidth = (int) Math.Ceiling(newHeight * MinimumAspectRatio);
        }
        else if (aspectRatio > MaximumAspectRatio)
        {
            // Too wide: the height is raised. For example, 2000 by 600 has a ratio of 3.33, so the
            // height becomes ceil(909.09) = 910.
            newHeight = (int) Math.Ceiling(newWidth / MaximumAspectRatio);
        }

        // Remembering the corrected size means the frame after SetResolution sees no change and
        // does not resize again.
        this.previousWidth = newWidth;
        this.previousHeight = newHeight;

        if (Screen.width != newWidth || Screen.height != newHeight)
        {
            Screen.SetResolution(newWidth, newHeight, false);
        }
    }
}
