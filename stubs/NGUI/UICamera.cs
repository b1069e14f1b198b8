// Stand-in for NGUI's UICamera: the NGUI event camera; onScreenResize is raised when the screen size changes between frames.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public delegate void OnScreenResize();

    public static OnScreenResize onScreenResize;

    private static int lastWidth = -1;
    private static int lastHeight = -1;

    private void Update()
    {
        int w = Screen.width, h = Screen.height;
        if (lastWidth < 0) { lastWidth = w; lastHeight = h; return; }
        if (w == lastWidth && h == lastHeight) return;
        lastWidth = w;
        lastHeight = h;
        if (onScreenResize != null) onScreenResize();
    }
}
