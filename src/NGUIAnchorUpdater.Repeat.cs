/*
 * Re-resolves NGUI anchors whenever the screen resizes while this component exists; RefreshAnchors
 * can also be called directly for one subtree or, with no transform, for every UIRect in the
 * scene.
 */
using UnityEngine;
public class NGUIAnchorUpdater : MonoBehaviour
{
    void Start()
    {
        UICamera.onScreenResize += OnScreenSizeChanged;
    }

    void OnDestroy()
    {
        UICamera.onScreenResize -= OnScreenSizeChanged;
    }

    void OnScreenSizeChanged()
    {
        RefreshAnchors();
    }

    public static void RefreshAnchors(Transform transform = null)
    {
        UIRect[] rects = null;
        if (transform == null)
        {
            rects = FindObjectsOfType<UIRect>();
        }
        else
        {
            rects = transform.GetComponentsInChildren<UIRect>();
        }

        for (int i = 0; i < rects.Length; ++i)
        {
            rects[i].ResetAnchors();
        }
    }
}
