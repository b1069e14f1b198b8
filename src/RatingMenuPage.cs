using System;

public class RatingMenuPage : RatingMenuPage<RatingMenuPage, IRateable>
{
	public static void Show(IRateable model, string source = null, Action callback = null)
	{
		// A song's data (the song with its score) is rated as its song, the kind the form and analytics know.
		if (model is SongData) model = ((SongData)model).Song;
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
