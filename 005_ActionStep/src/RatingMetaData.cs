using UniRx;

/// <summary>
/// Rating data of a rateable item; the average rating is observable so that displays follow it.
/// </summary>
public class RatingMetaData
{
	public RatingMetaData()
	{
		AverageRating = new ReactiveProperty<float>();
	}

	public ReactiveProperty<float> AverageRating { get; private set; }
}
