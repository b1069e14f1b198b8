/*
 * Shows the speed progress of the current lick as a slider with four icons, one for each slider
 * stop. On OnSetProgress it animates the handle forward to the stop for the current star count and
 * marks the icons reached. A picked tempo makes it jump straight to that stop. Restarts, a next
 * lick or enabling put it back to the first stop with the first icon highlighted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MGLickSlider : MonoBehaviour
{
    public Slider Slider;

    public List<MGLickSliderIcon> LickSliderIcons;

    /// <summary>
    /// Position the animation steps from; it is kept separately, so each animation continues from
    /// where the last one stopped.
    /// </summary>
    private float currentSliderValue;

    /// <summary>
    /// The first stop, used for tempo 0 and for zero stars.
    /// </summary>
    private const float DefaultSliderValue = 0.104f;

    private void Awake()
    {
        currentSliderValue = DefaultSliderValue;
        Slider.value = currentSliderValue;
        foreach (MGLickSliderIcon lickSlider in LickSliderIcons)
        {
            lickSlider.CheckMark.SetActive(false);
        }
        PauseMenuPage.OnRestart_Pressed += ResetUI;
        MiniGameEndMenu.OnRestart_Pressed += ResetUI;
        MGLickLogic.OnPlayNextLick += ResetUI;
        MGLickLogic.ForceOnSetProgress += ForceSliderMovement;
        MGLickLogic.OnSetProgress += UpdateSliderValue;
    }

    private void OnDestroy()
    {
        PauseMenuPage.OnRestart_Pressed -= ResetUI;
        MiniGameEndMenu.OnRestart_Pressed -= ResetUI;
        MGLickLogic.OnPlayNextLick -= ResetUI;
        MGLickLogic.ForceOnSetProgress -= ForceSliderMovement;
        MGLickLogic.OnSetProgress -= UpdateSliderValue;
    }

    private void OnEnable()
    {
        ResetUI();
    }

    /// <summary>
    /// Clears all colors and check marks, then highlights the first icon.
    /// </summary>
    private void ResetUI()
    {
        ResetIconColors();
        LickSliderIcons[0].Icon.color = Color.black;
        foreach (MGLickSliderIcon lickSlider in LickSliderIcons)
        {
            lickSlider.CheckMark.SetActive(false);
        }
        currentSliderValue = DefaultSliderValue;
        Slider.value = DefaultSliderValue;
    }

    private void UpdateSliderValue()
    {
        int amountOfStarsEarned = MenuPage<MGLickMenuPage>.Instance.LickLogic.GetAmountOfStarsEarned();
        StartCoroutine(IncreaseSliderValue(amountOfStarsEarned));
    }

    private void ResetIconColors()
    {
        foreach (MGLickSliderIcon lickSlider in LickSliderIcons)
        {
            lickSlider.Icon.color = Colors.White;
        }
    }

    /// <summary>
    /// Target stop per star count: 1 gives 0.351, 2 gives 0.605, 3 and 4 give 0.86, and anything
    /// else gives the first stop. The handle moves 0.009 per frame until it passes the target. It
    /// never moves backwards, because the loop does not run when the target lies behind it. From
    /// 5/6 of the target on, the icons are recolored each frame. For example, 2 stars from 0.104
    /// start marking after 45 frames (0.509 ≥ 0.504) and stop after 56 (0.608).
    /// </summary>
    private IEnumerator IncreaseSliderValue(int stars)
    {
        float cyc = DefaultSliderValue;
        switch (stars)
        {
            case 1:
                cyc = 0.351f;
                break;
            case 2:
                cyc = 0.605f;
                break;
            case 3:
                cyc = 0.86f;
                break;
            case 4:
                cyc = 0.86f;
                break;
        }
        while (cyc >= currentSliderValue)
        {
            currentSliderValue += 0.009f;
            Slider.value = currentSliderValue;
            yield return null;
            if (!(currentSliderValue >= cyc / 1.2f))
            {
                continue;
            }
            ResetIconColors();
            switch (stars)
            {
                case 0:
                    LickSliderIcons[0].Icon.color = Color.black;
                    break;
                case 1:
                    LickSliderIcons[0].CheckMark.SetActive(true);
                    LickSliderIcons[1].Icon.color = Color.black;
                    break;
                case 2:
                    LickSliderIcons[1].CheckMark.SetActive(true);
                    LickSliderIcons[2].Icon.color = Color.black;
                    break;
                case 3:
                    LickSliderIcons[2].CheckMark.SetActive(true);
                    LickSliderIcons[3].Icon.color = Color.black;
                    break;
                // Four stars check and highlight the last icon, since there is no fifth.
                case 4:
                    LickSliderIcons[3].CheckMark.SetActive(true);
                    LickSliderIcons[3].Icon.color = Color.black;
                    break;
            }
        }
    }

    public void SetPlaybackSpeed(int lickTempo)
    {
        MenuPage<MGLickMenuPage>.Instance.SetPlaybackSpeed(lickTempo);
    }

    /// <summary>
    /// Jumps to stop 0 to 3 for the tempo index and highlights that icon. Any other index keeps the
    /// current position with all icons cleared, and check marks are left untouched.
    /// </summary>
    public void ForceSliderMovement(int tempo)
    {
        ResetIconColors();
        switch (tempo)
        {
            case 0:
                currentSliderValue = 0.104f;
                LickSliderIcons[0].Icon.color = Color.black;
                break;
            case 1:
                currentSliderValue = 0.351f;
                LickSliderIcons[1].Icon.color = Color.black;
                break;
            case 2:
                currentSliderValue = 0.605f;
                LickSliderIcons[2].Icon.color = Color.black;
                break;
            case 3:
                currentSliderValue = 0.86f;
                LickSliderIcons[3].Icon.color = Color.black;
                break;
        }
        Slider.value = currentSliderValue;
    }
}
