/*
 * Offers the daily learning extents as choices. When one is picked it hides the menu and passes
 * that extent to the callback stored by Initialize. In development mode a test extent is placed
 * ahead of the catalogue.
 */
using System;
using System.Collections.Generic;

public class DailyLessonExtentSelectionMenu : DailyLessonChoiceMenu<DailyLearningExtent, DLExtentToggleButton>
{
    private Action<DailyLearningExtent> callback;

    public void Initialize(DailyLessonState lessonState, Action<DailyLearningExtent> callback)
    {
        // Stored first, because clicks reach it only through OnOptionClicked after the base
        // Initialize has set up the options.
        this.callback = callback;

        if (DebugConsole.DevelopmentMode)
        {
            // The extra entry goes into a new list, and AddRange copies the catalogue into it, so
            // the shared catalogue itself is left unchanged.
            List<DailyLearningExtent> inDebugCatalogue = new List<DailyLearningExtent>();
            inDebugCatalogue.Add(new DailyLearningExtent(1, "Tester", false));
            inDebugCatalogue.AddRange(DailyLearningExtents.ExtentCatalogue);
            Initialize(lessonState, inDebugCatalogue, "How much time do you have today?", string.Empty);
        }
        else
        {
            Initialize(lessonState, DailyLearningExtents.ExtentCatalogue, "How much time do you have today?", string.Empty);
        }
    }

    protected override void OnOptionClicked(DailyLearningExtent option)
    {
        Hide();
        callback(option);
    }
}
