using UnityEngine;
using UnityEngine.UI;

public class ScreenWideLayoutElement : LayoutElement {
    private Canvas canvas;

    protected override void OnEnable() {
        base.OnEnable();
        UpdateWidth();
    }

    /// <summary>
    /// Recomputes the width whenever the rect is resized.
    /// </summary>
    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        this.UpdateWidth();
    }

    private void UpdateWidth() {
        //not active + enabled
        if (!isActiveAndEnabled) return;

        //fix for embedded canvases with scale factor but empty camera reference
        if (canvas == null) canvas = GetComponentInParent<Canvas>();
        // Converts screen pixels to canvas units. For example, 1080 px at scale factor 2 gives
        // 540.
        if (canvas != null) preferredWidth = Screen.width / canvas.scaleFactor;
    }
}
