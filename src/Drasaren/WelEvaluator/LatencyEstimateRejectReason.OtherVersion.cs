namespace Drasaren.WelEvaluator
{
/**
 * \brief sync with DSP/LatencyEstimator.h
 */
public enum LatencyEstimateRejectReason
{
    TauInRange = 0,
    TauTooLow = 1,
    TauTooHigh = 2,
    Outlier = 3,
}
}
