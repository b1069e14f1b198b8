using System.Collections.Generic;

/// <summary>
/// The named parameters of the next automatic score-to-audio alignment, as the song editor sets
/// them: reset before an automatic alignment and set (to none) before saving. The aligner in this
/// tree runs on its fixed values, so nothing reads them yet.
/// </summary>
public static class ScoreWithAudioAlignParameters
{
    private static Dictionary<string, string> parameters = new Dictionary<string, string>();

    public static void Reset()
    {
        parameters = new Dictionary<string, string>();
    }

    public static void SetParameters(Dictionary<string, string> newParameters)
    {
        parameters = newParameters ?? new Dictionary<string, string>();
    }
}
