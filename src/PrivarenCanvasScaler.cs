using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Customized CanvasScaler component, as we want the UI aspect ratio to adjust, but with a maximum aspect ratio.
/// The maximum aspect ratio is 1.7777 aka 16:9, so that the iPad Pro will still view it in 16:9 assets
/// </summary>
public class PrivarenCanvasScaler : CanvasScaler
{
    /// Some code copied from https://bitbucket.org/Unity-Technologies/ui/src/b199cd7dba43179d55774ba9dd06efa0f6409915/UnityEngine.UI/UI/Core/CanvasScaler.cs?at=4.6&fileviewer=file-view-default
    /// Code removed is mainly that the logic for the different display modes

    private const float MaxAspectRatio = 16f / 9f;
    /// <summary>
    /// Scaling is averaged in log2 space, so matching width and height is symmetric. Example: a
    /// screen twice the reference width and half its height, with a match of 0.5, gives logs +1 and
    /// -1, an average of 0, and a scale factor of 1.
    /// </summary>
    private const float kLogBase = 2f;

    private Canvas canvas;

    protected override void OnEnable()
    {
        // Assigned before base.OnEnable, because the base class can run the scaling, which reads
        // canvas.
        canvas = GetComponent<Canvas>();

        base.OnEnable();
    }

    /// <summary>
    /// Force referencePixelsPerUnit, and the scaleFactor to use our max aspect ratio to determine the proper values
    /// </summary>
    protected override void HandleScaleWithScreenSize()
    {
        /* Remove the code that check for what display type the canvas is set to render to */
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        int targetDisplay = canvas.targetDisplay;

        // Display 0, or an index outside Display.displays, keeps the Screen size.
        if (targetDisplay > 0 && targetDisplay < Display.displays.Length)
        {
            Display activeDisplay = Display.displays[targetDisplay];
            screenSize = new Vector2(activeDisplay.renderingWidth, activeDisplay.renderingHeight);
        }

        /* Begin max aspect ratio correction */
        if (screenSize.x > screenSize.y)
        {
            // In landscape the width is capped at height * 16/9. Example: 2560x1080 is treated as
            // 1920x1080.
            var computedWidth = (screenSize.y * MaxAspectRatio);
            if (screenSize.x > computedWidth)
            {
                screenSize = new Vector2(computedWidth, screenSize.y);
            }
        }
        else
        {
            // In portrait the height is capped at width * 16/9. Example: 1080x2400 is treated as
            // 1080x1920.
            var computedHeight = (screenSize.x * MaxAspectRatio);
            if (screenSize.y > computedHeight)
            {
                screenSize = new Vector2(screenSize.x, computedHeight);
            }
        }

        /* Continue present code that cases on ScreenMatchMode */
        float scaleFactor = 0f;

        switch (m_ScreenMatchMode)
        {
            case ScreenMatchMode.MatchWidthOrHeight:

                float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                break;

            case ScreenMatchMode.Expand:
                // Expand takes the smaller ratio, so the whole reference resolution fits on
                // screen.
                scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                break;

            case ScreenMatchMode.Shrink:
                // Shrink takes the larger ratio, so the reference resolution fills the screen on
                // both axes.
                scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                break;
        }
        /* END present code that cases on ScreenMatchMode */

        SetScaleFactor(scaleFactor);
        SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit); // Call the base class to update its internal value
    }
}
