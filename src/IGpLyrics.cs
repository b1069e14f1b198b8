// The game's interface of the lyrics of a Guitar Pro file (GpLyrics).
using MusicScore;

public interface IGpLyrics
{
    /// <summary>A cursor over the lyric lines placed on the grid, or null when nothing is placed.</summary>
    GpLyricsCursor MakeLyricsCursor(ScoreTimeGrid grid);
}
