/*
 * Adds a rating form as a child and sets it up with the lesson blueprint, the menu page's action
 * button and gold badge colors.
 */
using Zenject;

public class DailyLessonRatingMenu : DailyLessonMenu
{
	public RatingForm RatingFormPrefab;

	public override void Initialize()
	{
		base.Initialize();

		var ratingForm = InstantiateExtensions.InstantiateAndPrepare(gameObject, RatingFormPrefab);

		ratingForm.Initialize(DailyLesson.Blueprint, MenuPage<DailyLessonMenuPage>.Instance.ActionButton, null, Colors.Badges.Gold, Colors.Badges.Gold, false, false);
	}
}
