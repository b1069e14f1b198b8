/*
 * On Start, for guitar with dynamic onboarding on, this recasts the skill-level radio group as a
 * yes/no tuning question. It hides the intermediate and advanced buttons and relabels the
 * remaining two. Otherwise the inspector texts stay unchanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OnboardingRadioButtons : MonoBehaviour
{
    public Text RadioButtonsTitle;
    public Text NewbieButtonText;
    public Text BeginnerButtonText;
    public Button NewbieButton;
    public Button IntermediateButton;
    public Button AdvancedButton;

    void Start()
    {
        if ((bool)VariableDeclarations.Activation.DynamicOnboarding && ProfileManager.CurrentInstrument == Instrument.Guitar)
        {
            RadioButtonsTitle.text = "Do you know how to tune your guitar?";
            IntermediateButton.gameObject.SetActive(false);
            AdvancedButton.gameObject.SetActive(false);
            NewbieButtonText.text = "No...";
            BeginnerButtonText.text = "Yes!";
        }
    }
}
