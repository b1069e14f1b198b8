using System;

public class RatingMenuPage : RatingMenuPage<RatingMenuPage, IRatable>
{
	public static void Show(IRatable model, string source = null, Action callback = null)
	{
		CreateInstance();
		Instance.ShowInstance(model, callback);
		FeedbackMetrics.LogOpenScreenRating(model, source);
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		// A back press counts as a cancelled rating for the current model.
		FeedbackMetrics.LogCancelRating(Model);
	}
}
