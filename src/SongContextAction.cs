/// <summary>
/// Actions offered on a song, such as favoriting, rating, editing, copying or reporting.
/// </summary>
public enum SongContextAction
{
	Favorite,
	Unfavorite,
	AddToCollection,
	GiveAsAssignment,
	ViewChordChart,
	Rate,
	Edit,
	Copy,
	Delete,
	Report,
	VisitCreator
}
