using UnityEngine;
using UnityEngine.UI;


namespace EvriNor.UnifiedUI
{
    /// <summary>
    /// Unity's built-in CanvasScaler changes the Canvas's scale when set
    /// to "Scale With Screen Size" (to try to match the reference resolution
    /// as best as it can based on your config).
    /// 
    /// This is fine for typical UI's but the native resolution is non-linear/uneven
    /// on ultra-wide monitors. Even something as simple as scaling window unit width
    /// and height based on the screen's aspect ratio is not possible.
    /// 
    /// This custom scaler, allows you to define the vertical/horizontal ratio
    /// of the scene that is shown at the maximum aspect ratio you desire.
    /// 
    /// e.g. If aspect ratio is maxed at 16/9,
    /// then even if a device has a 18/9 display, the scene is capped at 16/9.
    /// </summary>
    public class PrivarenCanvasScaler : CanvasScaler
    {
        /// <summary>
        /// The float literal forces float division; 16 / 9 in integers would give 1.
        /// </summary>
        private const float MaxAspectRatio = 16 / 9.0f;
        private const float kLogBase = 2;

        private Canvas canvas;

        protected override void OnEnable()
        {
            // base.OnEnable can run the scaling, which reads canvas, so canvas must be cached
            // first.
            canvas = GetComponent<Canvas>();
            base.OnEnable();
        }

        protected override void HandleScaleWithScreenSize()
        {
            //Get the updated screen size
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            int targetDisplay = canvas.targetDisplay;
            // Display 0 uses Screen size. A higher index uses that display's rendering size only
            // if the display exists.
            if (targetDisplay > 0 && targetDisplay < Display.displays.Length)
            {
                Display display = Display.displays[targetDisplay];
                screenSize = new Vector2(display.renderingWidth, display.renderingHeight);
            }

            if (screenSize.x > screenSize.y)
            {
                // If width is the larger side (e.g. The game is in landscape mode)  
                float minWidth = screenSize.y * MaxAspectRatio;
                // The width is capped at height * 16/9. For example, 2160x1080 is treated as
                // 1920x1080, so the scene shows no more than 16:9.
                if (screenSize.x > minWidth)
                {
                    screenSize = new Vector2(minWidth, screenSize.y);
                }
            }
            else
            {
                // Height is the larger side 
                float minHeight = screenSize.x * MaxAspectRatio;
                // In portrait the height is capped the same way. For example, 1080x2340 is treated
                // as 1080x1920.
                if (screenSize.y > minHeight)
                { 
                    screenSize = new Vector2(screenSize.x, minHeight);
                }
            }

            float scaleFactor = 0;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    {
                        // We take the log of the relative width and height before taking the average.
                        // Then we transform it back in the original space.
                        // the reason to transform in and out of logarithmic space is to have better behavior.
                        // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                        // In normal space the average would be (0.5 + 2) / 2 = 1.25
                        // In logarithmic space the average is (-1 + 1) / 2 = 0
                        float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                        float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                        // A match value of 0 follows width only, and 1 follows height only. For
                        // example, 1920x1080 against a 960x1080 reference gives logs 1 and 0. At
                        // 0.5 that yields 2^0.5, about 1.41.
                        float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                        scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                    }
                    break;
                case ScreenMatchMode.Shrink:
                    // Shrink takes the smaller ratio, so the whole reference resolution fits on
                    // screen.
                    scaleFactor = Mathf.Min(
                        screenSize.x / m_ReferenceResolution.x,
                        screenSize.y / m_ReferenceResolution.y
                    );
                    break;
                case ScreenMatchMode.Expand:
                    // Expand takes the larger ratio, so the reference resolution fills the screen
                    // on both axes.
                    scaleFactor = Mathf.Max(
                        screenSize.x / m_ReferenceResolution.x,
                        screenSize.y / m_ReferenceResolution.y
                    );
                    break;
            }
            SetScaleFactor(scaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }


    }
}
