using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Basic UI for the user trainer mode elements 
public class AdaptiveSpeedIndicator : MonoBehaviour
{
    public Slider Slider;
    public List<Image> LickSliderIcons;

    private float currentSliderValue = 0;
    private float currentSliderTargetValue = 0;

    // Slider Indicator values relative to Slider game object size
    // These are used to show the player how good they've been playing
    private const float DefaultSliderValue    = .104f;
    private const float SliderValueModifier   = .009f;

    private const float SnailSpeedLimit    = 0.65f;
    private const float TortoiseSpeedLimit = 0.8f;
    private const float RabbitSpeedLimit   = 0.9f;

    public void UpdateSliderValue(float speedValue, bool instantUpdate = false)
    {
        // Slider positions by speed: up to 0.65 gives 0.104, above 0.65 gives 0.351, above 0.8
        // gives 0.605 and above 0.9 gives 0.86. The limits are strict, so exactly 0.65 stays at
        // the default.
        float targetSliderValue = DefaultSliderValue;

        // Default indicator value is for the slowest playback; faster playback
        // speeds move the indicator further along
        if(speedValue > RabbitSpeedLimit)              
            targetSliderValue = .735f + .125f;
        else if(speedValue > TortoiseSpeedLimit)           
            targetSliderValue = .49f + .115f;
        else if(speedValue > SnailSpeedLimit)        
            targetSliderValue = .239f + .112f;
        
        // Skip setting value if value is more or less the same
        if(Mathf.Approximately(currentSliderTargetValue, targetSliderValue))
            return;

        currentSliderTargetValue = targetSliderValue;

        if (instantUpdate)
        {
            currentSliderValue = currentSliderTargetValue;
            Slider.value = currentSliderValue;
            SetIconColors();
        }
        else
        {
            // Only one slide may run at a time, so a new target cancels any move still in
            // progress.
            StopAllCoroutines();
            StartCoroutine(MoveSlider(currentSliderTargetValue));
        }
    }
       
    void ResetIconColors()
    {
        foreach(var lickSliderIcon in LickSliderIcons)
        {
            lickSliderIcon.color = Colors.White;
        }
    }

    void SetIconColors()
    {
        ResetIconColors();

        if(ScoringHandler.Instance == null)
            return;

        // Icons match the multiplier bands used for speed: 0 to 2 is icon 0 and 5 is icon 3. Other
        // values leave all icons white. At least four icons are needed.
        switch(ScoringHandler.Instance.ScoreCalculator.Multiplier)
        {
            case 0:
            case 1:
            case 2: LickSliderIcons[0].color = Color.black; break;
            case 3: LickSliderIcons[1].color = Color.black; break;
            case 4: LickSliderIcons[2].color = Color.black; break;
            case 5: LickSliderIcons[3].color = Color.black; break;
        }
    }

    // Moves the slider smoothly
    IEnumerator MoveSlider(float newSliderValue)
    {
        bool iconColorsPending = true;

        // Move slider in baby steps!
        while(Mathf.Abs(currentSliderValue - newSliderValue) >= SliderValueModifier)
        {
            if(currentSliderValue <= newSliderValue)
                currentSliderValue += SliderValueModifier; // Increase slider value
            else
                currentSliderValue -= SliderValueModifier; // Decrease slider value

            Slider.value = currentSliderValue;

            yield return null;

            // Update the icons once the slider gets close to its target
            if(iconColorsPending && Mathf.Abs(newSliderValue - currentSliderValue) < 0.1f)
            {
                iconColorsPending = false;
                SetIconColors();
            }
        }

        currentSliderValue = newSliderValue;
        Slider.value = currentSliderValue;
    }
}
