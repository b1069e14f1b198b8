/*
 * Loading menu whose headline is set to a fixed preparing message.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonLoadingMenu : DailyLessonMenu {
    
    public Text Headline;

    public override void Initialize() {
        base.Initialize();
        this.Headline.text = "We’re now preparing your lesson...";
    }
}
