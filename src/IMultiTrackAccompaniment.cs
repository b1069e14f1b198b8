/// <summary>
/// Reports whether accompaniment is a mixable multitrack and holds the lead track volume.
/// </summary>
public interface IMultiTrackAccompaniment
{
	bool IsMixableMultiTrack { get; }
	float LeadTrackVolume { get; set; } 
}
