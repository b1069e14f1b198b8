using Drasaren.WelEvaluator;
using UnityEngine;

public static class DifficultyEstimates {
    /// Estimated difficulty for a song not calculated in the Edit Mode
    public static readonly float NotCalculatedDifficultyEstimate = -1.0f;
}
