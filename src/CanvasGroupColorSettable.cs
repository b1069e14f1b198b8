/*
 * Adapts a CanvasGroup to IColorSettable by applying only the alpha of each color it receives.
 */
using UnityEngine;

public class CanvasGroupColorSettable : IColorSettable {
    public CanvasGroup canvasGroup;
    public CanvasGroupColorSettable(CanvasGroup cg) {
        canvasGroup = cg;
    }
    public void SetColor(Color newColor) {
        canvasGroup.alpha = newColor.a;
    }
}
