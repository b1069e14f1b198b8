/*
 * Base for menus that show a headline and one toggle button per option; it focuses an initially
 * selected option and leaves click handling to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class DailyLessonChoiceMenu<TModel, TView> : DailyLessonMenu where TModel : SchedulingOption where TView : DailyLessonOptionToggleButton<TModel> {
    
    public Text HeadlineText;

    public RectTransform OptionsWrapper;

    public TView ChoiceToggleButtonPrefab;

    /// <summary>
    /// Builds one button per option in list order, each colored with the current state color. The
    /// button whose option equals initialSelection by == gets focus; if several match, the last one
    /// does, and if none match, nothing is focused.
    /// </summary>
    protected void Initialize(List<TModel> options, string headlineText, TModel initialSelection = null) {
        base.Initialize();
        this.HeadlineText.text = headlineText;

        var candidateil = default(TView);

        foreach (var option in options) {
            var optionObj = InstantiateExtensions.InstantiateAndPrepare(OptionsWrapper, ChoiceToggleButtonPrefab);
            optionObj.Initialize(option, DailyLessonMenuPage.CurrentStateColor, OnOptionClicked);

            if (option == initialSelection) {
                candidateil = optionObj;
            }
        }

        if (candidateil != null) {
            candidateil.Focus();
        }
    }

    protected abstract void OnOptionClicked(TModel model);
}
