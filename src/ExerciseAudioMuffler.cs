using UnityEngine;

/// <summary>
/// The muffler of the exercise's audio track: a low-pass filter the track hands to its playback
/// source while muffling is on, so the backing track sounds apart from the player's recording.
/// </summary>
public class ExerciseAudioMuffler : MonoBehaviour
{
    private BiquadFilter filter;

    /// <summary>The filter, made on first use.</summary>
    public BiquadFilter Filter
    {
        get
        {
            if (filter == null)
            {
                filter = new BiquadFilter(BiquadFilter.Type.Lowpass);
            }
            return filter;
        }
    }

    private void OnDestroy()
    {
        if (filter != null)
        {
            filter.Dispose();
            filter = null;
        }
    }
}
