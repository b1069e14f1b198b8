using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MGLickSlider : MonoBehaviour
{
    public Slider Slider;

    public List<MGLickSliderIcon> LickSliderIcons;

    private float currentSliderValue;
    /// <summary>
    /// This is the idle position before any star. The star positions 0.351, 0.605 and 0.86 are
    /// repeated in IncreaseSliderValue and ForceSliderMovement, so keep them in step.
    /// </summary>
    private const float DefaultSliderValue = 0.104f;

    private void Awake()
    {
        // Set default slider value.
        currentSliderValue = DefaultSliderValue;
        Slider.value = currentSliderValue;

        // Disable checkmarks on the slider.
        foreach (var icon in LickSliderIcons)
        {
            icon.CheckMark.SetActive(false);
        }

        // A restart from either menu, or moving to the next lick, puts the slider back to idle.
        PauseMenuPage.OnRestart_Pressed += ResetUI;
        MiniGameEndMenu.OnRestart_Pressed += ResetUI;
        MGLickLogic.OnPlayNextLick += ResetUI;

        // If we use the debug menu to jump to a certain "star", we will send the index as an int with this event call.
        MGLickLogic.ForceOnSetProgress += ForceSliderMovement;
        MGLickLogic.OnSetProgress += UpdateSliderValue;
    }

    private void OnDestroy()
    {
        PauseMenuPage.OnRestart_Pressed -= ResetUI;
        MiniGameEndMenu.OnRestart_Pressed -= ResetUI;
        MGLickLogic.OnPlayNextLick -= ResetUI;

        // If we use the debug menu to jump to a certain "star", we will send the index as an int with this event call.
        MGLickLogic.ForceOnSetProgress -= ForceSliderMovement;
        MGLickLogic.OnSetProgress -= UpdateSliderValue;
    }

    private void OnEnable()
    {
        // Resetting on enable means a re-enabled slider always starts idle.
        ResetUI();
    }

    #region Public Methods

    /// <summary>
    /// Resets checkmarks and the icon colors.
    /// </summary>
    private void ResetUI()
    {
        ResetIconColors();

        // Reset the color for the first icon.
        LickSliderIcons[0].Icon.color = Colors.Badges.Black;

        // Reset all checkmarks.
        foreach (var icon in LickSliderIcons)
        {
            icon.CheckMark.SetActive(false);
        }

        // Revert the slider back to idle.
        currentSliderValue = DefaultSliderValue;
        Slider.value = DefaultSliderValue;
    }

    private void UpdateSliderValue()
    {
        int amountOfStarsEarned = MenuPage<MGLickMenuPage>.Instance.LickLogic.GetAmountOfStarsEarned();
        StartCoroutine(IncreaseSliderValue(amountOfStarsEarned));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Resets the icon color back to idle.
    /// </summary>
    private void ResetIconColors()
    {
        foreach (var icon in LickSliderIcons)
        {
            icon.Icon.color = Colors.White;
        }
    }
    #endregion

    #region Iterators

    /// <summary>
    /// Animates the slider when we play a lick.
    /// If we play it correctly, makes it smoothly move to the next value.
    /// If we fail, we just move it a slight bit.
    /// </summary>
    IEnumerator IncreaseSliderValue(int amountOfStarsEarned)
    {
        // Set default slider value.
        float targetValue = DefaultSliderValue;

        // Three and four stars share the end position. Any other count keeps the idle target.
        switch (amountOfStarsEarned)
        {
            case 1:
                targetValue = 0.351f;
                break;
            case 2:
                targetValue = 0.605f;
                break;
            case 3:
                targetValue = 0.86f;
                break;
            case 4:
                targetValue = 0.86f;
                break;
        }

        // The loop exits only after passing the target. From 0.104 to 0.351 takes 28 steps and
        // ends at 0.356. A zero-star attempt from idle moves one step to 0.113. If the slider is
        // already past the target, it never moves back.
        while (targetValue >= currentSliderValue)
        {
            // Increase the value by 0.009
            currentSliderValue += 0.009f;
            
            // Change the slider value based using the increased value. 
            Slider.value = currentSliderValue;

            // This adjusts the speed.
            yield return null;

            // The icons switch before the slider arrives. For one star this happens once the value
            // passes 0.351/1.2, about 0.2925, and it is reapplied on every later frame.
            if (currentSliderValue >= targetValue/1.2f)
            {
                // Reset the icon colors.
                ResetIconColors();

                // Set the icon color and step the checkmark.
                switch (amountOfStarsEarned)
                {
                    case 0:
                        LickSliderIcons[0].Icon.color = Colors.Badges.Black;
                        break;
                    case 1:
                        LickSliderIcons[0].CheckMark.SetActive(true);
                        LickSliderIcons[1].Icon.color = Colors.Badges.Black;
                        break;
                    case 2:
                        LickSliderIcons[1].CheckMark.SetActive(true);
                        LickSliderIcons[2].Icon.color = Colors.Badges.Black;
                        break;
                    case 3:
                        LickSliderIcons[2].CheckMark.SetActive(true);
                        LickSliderIcons[3].Icon.color = Colors.Badges.Black;
                        break;
                    // No fifth icon exists, so four stars only ticks the last checkmark and keeps
                    // the last icon highlighted.
                    case 4:
                        LickSliderIcons[3].CheckMark.SetActive(true);
                        LickSliderIcons[3].Icon.color = Colors.Badges.Black;
                        break;
                }
            }
        }
    }
    #endregion

    #region Event Methods

    /// <summary>
    /// This is called in the editor inspector to set the playback speed when we tap a button.
    /// </summary>
    public void SetPlaybackSpeed(int playbackSpeed)
    {
        // This needs the menu page instance to exist.
        MenuPage<MGLickMenuPage>.Instance.SetPlaybackSpeed(playbackSpeed);
    }

    /// <summary>
    /// This is called from the debug panel when we trigger the player's progress, so we can see the colors and animation go forward or back.
    /// </summary>
    public void ForceSliderMovement(int starIndex)
    {
        ResetIconColors();

        // Only indices 0 to 3 move the slider. Checkmarks are left as they were.
        switch (starIndex)
        {
            case 0:
                currentSliderValue = DefaultSliderValue;
                LickSliderIcons[0].Icon.color = Colors.Badges.Black;
                break;
            case 1:
                currentSliderValue = 0.351f;
                LickSliderIcons[1].Icon.color = Colors.Badges.Black;
                break;
            case 2:
                currentSliderValue = 0.605f;
                LickSliderIcons[2].Icon.color = Colors.Badges.Black;
                break;
            case 3:
                currentSliderValue = 0.86f;
                LickSliderIcons[3].Icon.color = Colors.Badges.Black;
                break;
        }

        Slider.value = currentSliderValue;
    }
    #endregion
}
