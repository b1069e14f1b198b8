using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Data container for score-to-audio measure alignment meta data.
/// </summary>
[Serializable]
public class AlignmentMetaData
{
    /// <summary>
    /// Score indexes for every aligned measure
    /// </summary>
    public int[] measureIndexes;

    /// <summary>
    /// Start times (in seconds) of every aligned measure
    /// </summary>
    public float[] measureStartTimesInAudioSec;
    
    /// <summary>
    /// Alignment confidence value for every aligned measure
    /// </summary>
    public float[] alignmentConfidences;

    /// <summary>
    /// Requires all three arrays to be non-null and of equal length, so index i names the same
    /// measure in each; a null array throws NullReferenceException before the length check.
    /// </summary>
    public AlignmentMetaData(int[] _scoreMeasureIndexes,
                            float[] _measureStartTimesInAudioSec,
                            float[] _alignmentConfidences)
    {
        // Check that lengths match up
        if (_scoreMeasureIndexes.Length != _measureStartTimesInAudioSec.Length
            || _scoreMeasureIndexes.Length != _alignmentConfidences.Length)
        {
            throw new ArgumentException("AlignmentMetaData: _scoreMeasureIndexes.Length != _measureStartTimesInAudioSec.Length"
                + " || _scoreMeasureIndexes.Length != _alignmentConfidences.Length");
        }

        // The arrays are stored by reference, so later changes by the caller show up here and in
        // ToDictionary.
        measureIndexes = _scoreMeasureIndexes;
        measureStartTimesInAudioSec = _measureStartTimesInAudioSec;
        alignmentConfidences = _alignmentConfidences;
    }

    /// <summary>
    /// Leaves all three arrays null, so this instance skips the equal-length check.
    /// </summary>
    public AlignmentMetaData()
    {
        
    }

    /// <summary>
    /// Produces {"alignerVersion": "0.2", "data": {three arrays}}; the arrays go in unconverted and
    /// may be null.
    /// </summary>
    public IDictionary ToDictionary()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        result.Add("alignerVersion", "0.2");
        
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add( "measureIndexes", measureIndexes);
        data.Add( "measureStartTimesInAudioSec", measureStartTimesInAudioSec);
        data.Add( "alignmentConfidences", alignmentConfidences);
        
        result.Add( "data", data);

        return result;
    }
}
