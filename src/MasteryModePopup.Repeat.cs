/*
 * Shows a coloured text popup that fades in, follows the horizontal shift of the gameplay track,
 * and vanishes once it leaves the camera view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MasteryModePopup : MonoBehaviour
{
    public Image Background;
    public Text Label;
    public CanvasGroup Canvas;
    public Transform InitPos;

    TabBlocks tabBlocks;

    /// <summary>
    /// Screen x of the track origin when the popup was placed. Update moves the popup by the change
    /// from this value.
    /// </summary>
    float refX;

    const float FadeSpeed = 3f;

    public void Awake()
    {
        // Hide it, position doesn't matter
        Canvas.alpha = 0;
    }

    public void Show(string text, Color color)
    {
        // Stopping the earlier coroutine lets a new message replace one that is still showing.
        StopAllCoroutines();
        StartCoroutine(ShowCoroutine(text, color));
    }

    IEnumerator ShowCoroutine(string text, Color color)
    {
        // Find the reference object
        if (tabBlocks == null)
        {
            GameObject go = GameObject.Find("Gameplay3DElements");

            if (go != null)
                tabBlocks = go.GetComponent<TabBlocks>();
        }

        yield return new WaitForEndOfFrame();

        refX = tabBlocks != null ? tabBlocks.ToScreenPosition(Vector3.zero).x : 0;
        transform.position = InitPos.position;

        // Set values properly
        Background.color = color;
        Label.text = text;
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);

        while (Canvas.alpha < 1)
        {
            // At FadeSpeed 3 the fade-in takes about a third of a second.
            Canvas.alpha += FadeSpeed * Time.deltaTime;
            yield return null;
        }

        Vector2 v = Vector2.zero; Vector3[] coords = new Vector3[4];
        RectTransform rt = this.transform as RectTransform;
        // Stays shown while IsInCameraView returns true, then disappears at once without a fade-out.
        while (UIRectTransformUtility.IsInCameraView(rt, ref v, ref coords, 0))
            yield return null;

        Canvas.alpha = 0;
    }

    bool Visible { get { return Canvas.alpha > 0; } }

    public void Update()
    {
        // Repositioning runs only while the popup has some alpha.
        if (Visible == false)
            return;

        // Account for screen shift
        float x = tabBlocks != null ? tabBlocks.ToScreenPosition(Vector3.zero).x : 0;
        // The x difference is scaled by Screen.width. For example, a shift of 0.1 on a
        // 1920-pixel-wide screen moves the popup 192 pixels right.
        Vector3 pos = InitPos.position + (x - refX) * Screen.width * Vector3.right;

        transform.position = pos;
    }
}
