/// <summary>
/// Areas a product tour can point at: the carousel, a playlist or a unit.
/// </summary>
public enum ProductTourTarget
{
	Carousel,
	Playlist,
	Unit,
}
