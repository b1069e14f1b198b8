using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Base for menus that offer a list of options as buttons. Subclasses decide what a click does.
/// </summary>
public abstract class DailyLessonChoiceMenu<TModel, TView> : DailyLessonMenu where TModel : DailyLessonOption where TView : DLChoiceButton<TModel>
{
    public Text Headline;
    public Text Message;

    // Parent object that the option buttons are instantiated into.

    public RectTransform OptionsWrapper;
    public TView ChoiceToggleButtonPrefab; 

    protected DailyLessonChoiceMenu()
    {
    }

    protected void Initialize(List<TModel> options, string headline, string message = "", TModel focusedOption = null)
    {
        base.Initialize();
        Headline.text = headline;

        if (Message != null)
        {
            Message.text = message;
            // Message is optional in the prefab and hidden when the text is empty.
            Message.gameObject.SetActive(!string.IsNullOrEmpty(message));
        }

        TView buttonToFocus = null;

        foreach (TModel option in options)
        {
            TView buttonView = OptionsWrapper.InstantiateAndPrepare(ChoiceToggleButtonPrefab, false, null);
            buttonView.Initialize(option, DailyLessonMenuPage.CurrentStateColor, OnOptionClicked);

            if (option == focusedOption)
            {
                buttonToFocus = buttonView;
            }
        }

        // The button to focus is where there is currently an active and highlighted portion of the screen (the user's focused attention for this step). 
        if (buttonToFocus != null)
        {
            buttonToFocus.Focus();
        }
    }

    protected abstract void OnOptionClicked(TModel option);
}
