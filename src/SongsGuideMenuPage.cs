/*
 * Prompts the player to take a tour. Show creates and opens the page and keeps the steps, and the
 * two buttons either start the tour with those steps or just close the page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Asks whether to start the tour. Yes hands the steps to GuideStepsPresenter for the MenuBar page.
/// </summary>
public class SongsGuideMenuPage : AnimatedMenuPage<SongsGuideMenuPage> 
{
    [SerializeField]
    private GameObject textElement;

    [SerializeField]
    private Button yesButton;

    [SerializeField]
    private Button noButton;

    private List<GuideStep> steps;


    public static void Show(List<GuideStep> steps)
    {
        var instance = CreateInstance();
        instance.Open();
        instance.ShowHelpInstance(steps);
    }

    public void HandleStartTourClick()
    {
        GuideTracking.TrackTourStarted();
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        textElement.gameObject.SetActive(false);
        // The steps kept by Show are handed over before Close, after the start is tracked and the
        // prompt's controls are hidden.
        GuideStepsPresenter.ShowSteps(MenuPage<MenuBar>.Instance, steps);
        Close();    
    }

    public void HandleNoTourClick()
    {
        Close();
    }

    private void ShowHelpInstance(List<GuideStep> steps)
    {
        this.steps = steps;
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
    }
}
