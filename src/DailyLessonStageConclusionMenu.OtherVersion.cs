using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using static DailyLesson;
using static DailyLessonKey;
using static ColorExtensions;
using static ZINHETB;

public class DailyLessonStageConclusionMenu : DailyLessonMenu
{
    public Text Headline;
    public Image BadgeBorder, BadgeFill, CheckMarkIcon;

    private static readonly TimeSpan Duration = TimeSpan.FromSeconds(1.5f);

    public DailyLessonStageConclusionMenu() { }

    public override void Initialize()
    {
        base.Initialize();

        Headline.text = string.Format("{0} finished. Keep it up!", CurrentStage.Title);

        // The fill uses a shade derived from the stage colour by ToHighlightColor(0.9f), while the border
        // and check mark keep the stage colour itself.
        var color = CurrentStage.Color; var lighterColor = color.ToHighlightColor(0.9f);
        BadgeBorder.color = CheckMarkIcon.color = color;
        BadgeFill.color = lighterColor;

        // After 1.5 seconds the stage is marked concluded. AddTo ties the timer to this object, so
        // a destroyed menu never sets the flag.
        Observable.Timer(Duration).Subscribe(
            _ => CurrentStage.IsConcluded.Value = true
        ).AddTo(this);
    }
}
