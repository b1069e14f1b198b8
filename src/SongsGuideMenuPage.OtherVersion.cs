/*
 * Asks whether to start a guidance tour: Show opens the page, stores the steps and shows the yes
 * and no buttons. Choosing yes plays a click, hides the prompt and hands the steps to GuidanceKit
 * before closing. Choosing no just closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongsGuideMenuPage : AnimatedMenuPage<SongsGuideMenuPage>
{
    [SerializeField] private GameObject textElement;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    
    private List<GuidanceStep> steps;

    public static void Show(List<GuidanceStep> steps)
    {
        CreateInstance();

        Instance.Open();
        Instance.ShowHelpInstance(steps);
    }

    public void HandleStartTourClick()
    {
        SimplePlayerSingleton.PlayClickSound();

        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        textElement.gameObject.SetActive(false);

        // Uses the steps stored by Show; the tour runs on the MenuBar page instance rather than on
        // this page.
        GuidanceKit.Enable(MenuPage<MenuBar>.Instance, steps);

        Close();
    }

    public void HandleNoTourClick()
    {
        Close();
    }

    private void ShowHelpInstance(List<GuidanceStep> steps)
    {
        this.steps = steps;
        
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
    }
}
