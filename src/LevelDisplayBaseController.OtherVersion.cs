/*
 * Drives a level readout, a fill image plus a number, that animates toward a target Level each
 * frame. Subclasses decide the step toward the target and the fill fraction. Update applies them
 * while DisplayedLevel differs from Level. Only when the integer part changes does it rewrite the
 * text, restart the pop scale animation and raise DisplayedLevelChanged. Reset with resetDisplay
 * false keeps the current display, so the change animates rather than jumps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public abstract class LevelDisplayBaseController : MonoBehaviour
{
    private const float BackgroundActiveColor = 0.4f;
    private const float BackgroundFadedColor = 0.1f;

    public Image FillImage;
    public Image FillBackgroundImage;
    public Text LevelText;

    // Track the number being displayed on screen
    private int displayedLevelText;

    public float Level { get; private set; }

    public float DisplayedLevel { get; private set; }

    public bool Animating
    {
        get
        {
            // This is an exact float comparison, so a subclass's step must end by returning Level
            // itself, or the animation never stops.
            return Level != DisplayedLevel;
        }
    }

    public event EventHandler DisplayedLevelChanged;

    public void Reset(float level = 0f, bool resetDisplay = true)
    {
        Initialize(level, resetDisplay);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Fade()
    {
        // Blanks the readout and dims the background without changing Level; the active alpha
        // comes back only once Update sees Level differ from DisplayedLevel.
        LevelText.text = string.Empty;
        
        FillImage.fillAmount = 0f;
        if (FillBackgroundImage != null)
        {
            GraphicExtensions.SetImageAlpha(FillBackgroundImage, BackgroundFadedColor);
        }
    }

    private void Awake()
    {
        Initialize(Level);
    }

    private void Initialize(float level, bool resetDisplay = true)
    {
        Level = level;

        if (resetDisplay)
        {
            DisplayedLevel = level;
        }

        FillImage.fillAmount = CalculateFillAmount();
        SetText(LevelText, (int)DisplayedLevel);

        // Kept in step with the text so Update can tell when the whole number shown on screen
        // changes.
        displayedLevelText = (int)DisplayedLevel;
    }

    protected virtual void SetText(Text text, int value)
    {
        text.text = value.ToString();
    }


    private void Update()
    {
        if (Level != DisplayedLevel)
        {
            DisplayedLevel = CalculateDisplayedLevel();
            if (FillBackgroundImage != null)
            {
                GraphicExtensions.SetImageAlpha(FillBackgroundImage, BackgroundActiveColor);
            }
            FillImage.fillAmount = CalculateFillAmount();

            int intDisplayedLevel = (int)DisplayedLevel;
            if (displayedLevelText != intDisplayedLevel)
            {
                SetText(LevelText, intDisplayedLevel);
                displayedLevelText = intDisplayedLevel;

                // Stopping first restarts the pop from full size instead of letting two scale
                // coroutines fight over the same transform.
                StopAllCoroutines();
                StartCoroutine(ScaleCoroutine());
                
                if (DisplayedLevelChanged != null)
                {
                    DisplayedLevelChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    private readonly Vector3 LevelTextMaxScale = new Vector3(1.2f, 1.2f, 1.2f);
    private readonly Vector3 LevelTextDefaultScale = new Vector3(1f, 1f, 1f);

    protected abstract float CalculateDisplayedLevel();
    protected abstract float CalculateFillAmount();

    private IEnumerator ScaleCoroutine()
    {
        float t = 0;

        while (t < 1f)
        {
            LevelText.transform.localScale = Vector3.Lerp(LevelTextMaxScale,
                LevelTextDefaultScale,
                t);
            // At a rate of 4 per second, the shrink from 1.2x toward 1x lasts about a quarter of a
            // second.
            t += Time.deltaTime * 4f;

            yield return null;
        }
    }
}
