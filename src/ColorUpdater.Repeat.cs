/*
 * Fades a list of IColorSettable targets from a start colour to a target colour, with progress
 * running from 0 to 1 at speed per second (6 gives about 0.17 s). UpdateColors resets progress and
 * enables the component. Update pushes an in-between colour whenever progress passes the next
 * threshold, and at 1 it sets the exact target, disables itself and raises OnFadeEnded.
 * lastSetColor lets the one-argument overload start from wherever the last fade stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorUpdater : MonoBehaviour
{
    public float speed = 6f;

    public List<IColorSettable> colorSettables = new List<IColorSettable>();

    private float colorFade = 1f;

    private float nextApplicableColorFade = 1f;

    public float updateStep;

    private Color targetColor;

    private Color startColor;

    private Color lastSetColor;

    public event EventHandler OnFadeEnded;

    private void Update()
    {
        this.colorFade += Time.smoothDeltaTime * this.speed;
        if (this.colorFade >= 1f)
        {
            ColorUpdater.SetColorForObjects(this.colorSettables, this.targetColor);
            this.lastSetColor = this.targetColor;
            base.enabled = false;
            if (this.OnFadeEnded != null)
            {
                this.OnFadeEnded(this, EventArgs.Empty);
            }
        }
        else if (this.colorFade > this.nextApplicableColorFade)
        {
            Color color = Color32.Lerp(this.startColor, this.targetColor, this.colorFade);
            ColorUpdater.SetColorForObjects(this.colorSettables, color);
            this.lastSetColor = color;
            // Throttles pushes: with updateStep 0.1, a push at 0.12 waits until progress exceeds
            // 0.22; with 0, every frame pushes.
            this.nextApplicableColorFade = this.colorFade + this.updateStep;
        }
    }

    public void UpdateColors(Color color)
    {
        // Before any colour has been set, this starts from the default Color, with all channels
        // zero.
        this.UpdateColors(color, this.lastSetColor);
    }

    public void UpdateColors(Color color, Color fromColor)
    {
        this.startColor = fromColor;
        this.targetColor = color;
        this.colorFade = 0f;
        this.nextApplicableColorFade = 0f;
        base.enabled = true;
    }

    public static void SetColorForObjects(IList<IColorSettable> objects, Color color)
    {
        int count = objects.Count;
        for (int i = 0; i < count; i++)
        {
            objects[i].SetColor(color);
        }
    }
}
