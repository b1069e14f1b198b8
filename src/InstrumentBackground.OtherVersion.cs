using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// 
/// A raw image that displays either the green or black background, depending on if it 
/// instantiated as an instrument background or normal background.  
/// 
/// Handles resizing of background based on resolution.
/// 
/// </summary>
[ExecuteInEditMode]
public class InstrumentBackground : RawImage
{
    public Boolean Green = false;

    /* BEHAVIOR */
    protected override void Awake()
    {
        base.Awake();

        // Refit the image whenever the resolution changes. AddTo ties the subscription to this
        // object, so it is disposed when the object is destroyed.
        ResolutionMonitor.ResolutionChanged.DeferWhileDisabled(this)
            .Subscribe(_ => UpdateAppearance())
            .AddTo(this);
    }


    protected override void Start()
    {
        base.Start();
        // In play mode the update waits for the end of the frame, so the RectTransform has its
        // laid-out size before the UV ratio is read. In edit mode it updates at once.
        if (Application.isPlaying)
            StartCoroutine(UpdateAppearanceSafe());
        else
            UpdateAppearance();
    }

    IEnumerator UpdateAppearanceSafe()
    {
        yield return new WaitForEndOfFrame();
        UpdateAppearance();
    }

    /// <summary>
    /// Toggles this instance of background manager on or off.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public void SetInstrumentsBackgroundType(bool enabled)
    {
        if (enabled)
        {
            base.enabled = true;
            this.material = Green ? BackgroundManager.GreenBackground : BackgroundManager.BlackBackground;
            this.texture = BackgroundManager.CurrentBackground;
            color = Color.black;
        }
        else
        {
            base.enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void UpdateAppearance()
    {
        ResetMaterial();
        ResetTexture();
        ResetUVMapping();
    }

    public void Toggle(bool Enabled)
    {
        gameObject.SetActive(Enabled);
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
        // The image samples the vertical middle band at full width. For example, a 1080×1920 rect
        // gives ratio 0.5625, so uvRect starts at y 0.21875 with height 0.5625.
        float heightWidthRatio = rectTransform.rect.height / rectTransform.rect.width;
        uvRect = new Rect(0, (1f - heightWidthRatio) * .5f, 1f, heightWidthRatio);
    }

}
