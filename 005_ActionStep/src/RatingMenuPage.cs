using System;

public class RatingMenuPage : RatingMenuPage<RatingMenuPage, IRateable>
{
	public static void Show(IRateable model, string source = null, Action callback = null)
	{
		CreateInstance();
		Instance.ShowInstance(model, callback);
		RatingAnalytics.SendClickedEvent(model, source);
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		// A back press counts as a cancelled rating for the current model.
		RatingAnalytics.SendCancelledEvent(Model);
	}
}
