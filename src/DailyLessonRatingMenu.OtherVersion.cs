/*
 * Instantiates a rating form under this menu and initializes it with the lesson blueprint, the
 * page's action button and gold badge colours.
 */
using UnityEngine;
using static DailyLesson;
using static InstantiateExtensions;
using static MenuPage<DailyLessonMenuPage>;

public class DailyLessonRatingMenu : DailyLessonMenu
{
    public RatingForm RatingFormPrefab;

    public DailyLessonRatingMenu() { }

    public override void Initialize()
    {
        base.Initialize();

        InstantiateAndPrepare(gameObject, RatingFormPrefab)
            .Initialize(Blueprint, Instance.ActionButton, null, Colors.Badges.Gold, Colors.Badges.Gold, false);
    }
}
