/*
 * Base for UI meters that animate a shown level toward a target Level. While the two differ,
 * Update asks the subclass for the next shown value and fill amount each frame. When the
 * whole-number part changes, it rewrites the text, restarts a shrinking scale animation and raises
 * DisplayedLevelChanged. Initialize jumps straight to a level without animating.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class LevelDisplayBaseController : MonoBehaviour
{
    public Image FillImage;
    public Text LevelText;
    private int displayedLevelText;

    public Vector3 LevelTextMaxScale = new Vector3(1.2f, 1.2f, 1.2f);
    public Vector3 LevelTextDefaultScale = new Vector3(1, 1, 1);

    public event EventHandler DisplayedLevelChanged;

    public float Level { get; set; }

    public float DisplayedLevel { get; private set; }

    public bool Animating { get { return Level != DisplayedLevel; } }

    protected abstract float CalculateDisplayedLevel();

    protected abstract float CalculateFillAmount();

    public void Reset(float level = 0)
    {
        Initialize(level);
    }

    /// <summary>
    /// With resetDisplay false only the target level changes, and Update animates the shown level
    /// toward it.
    /// </summary>
    public void Reset(float level, bool resetDisplay)
    {
        if (resetDisplay)
        {
            Initialize(level);
        }
        else
        {
            Level = level;
        }
    }

    private void Awake()
    {
        Initialize(Level);
    }

    private void Initialize(float level = 0)
    {
        var leveltext = (int)level;
        Level = level;
        DisplayedLevel = level;
        // Here the fill is only the fractional part, so 3.4 shows text 3 and fill 0.4; during
        // animation each subclass's CalculateFillAmount decides the fill instead.
        FillImage.fillAmount = level - leveltext;
        SetText(LevelText, leveltext);
        displayedLevelText = leveltext;
    }

    protected virtual void SetText(Text text, int value)
    {
        text.text = value.ToString();
    }

    private IEnumerator ScaleCoroutine()
    {
        // Runs for about a quarter second, since i grows by four times the frame time, shrinking
        // the text from the max scale to the default scale.
        for (float i = 0; i < 1.0f; )
        {
            LevelText.transform.localScale = Vector3.Lerp(LevelTextMaxScale, LevelTextDefaultScale, i);
            i += Time.deltaTime * 4;
            yield return null;
        }
    }

    private void Update()
    {
        if (Level != DisplayedLevel)
        {
            DisplayedLevel = CalculateDisplayedLevel();
            FillImage.fillAmount = CalculateFillAmount();

            int newLevelText = (int)DisplayedLevel;
            if (displayedLevelText != newLevelText)
            {
                SetText(LevelText, newLevelText);
                displayedLevelText = newLevelText;
                // Stopping the running coroutines first keeps an earlier scale animation from
                // fighting the new one.
                StopAllCoroutines();
                StartCoroutine(ScaleCoroutine());
                if (DisplayedLevelChanged != null)
                {
                    DisplayedLevelChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
