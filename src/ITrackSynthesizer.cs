/// <summary>A background track player that synthesizes the notes of a track at a volume.</summary>
public interface ITrackSynthesizer : IMidiPlayer
{
    float TrackVolume { get; set; }
}
