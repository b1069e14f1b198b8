/*
 * Shows a shared background texture through a green or black material, cropped to the rect's
 * aspect ratio; in play mode the update waits until the frame ends, and in edit mode it applies at
 * once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class InstrumentBackground : RawImage
{
    public bool Green = false;

    protected override void Start()
    {
        base.Start();
        if (Application.isPlaying)
        {
            StartCoroutine(UpdateAppearanceSafe());
        }
        else
        {
            UpdateAppearance();
        }
    }

    public void UpdateAppearance()
    {
        ResetMaterial();
        ResetTexture();
        ResetUVMapping();
    }

    protected void ResetMaterial()
    {
        material = Green ? BackgroundManager.GreenBackground : BackgroundManager.BlackBackground;
    }

    private void ResetTexture()
    {
        texture = BackgroundManager.CurrentBackground;
    }
    
    private void ResetUVMapping()
    {
        var aspect = rectTransform.rect.height / rectTransform.rect.width;
        // A rect of width 200 and height 100 gives aspect 0.5, so v runs from 0.25 to 0.75, which
        // is the centered half of the texture.
        uvRect = new Rect(0, (1 - aspect) * 0.5f, 1, aspect);
    }

    public void Toggle(bool active)
    {
        gameObject.SetActive(active);
    }

    private IEnumerator UpdateAppearanceSafe()
    {
        yield return new WaitForEndOfFrame();
        UpdateAppearance();
    }

}
