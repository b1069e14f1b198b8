/*
 * Four options for whether features are computed and cached, or read from a cache.
 */
namespace Drasaren.MeterTracker
{
    public enum FeatureCacheMode
    {
        doNotUse,
        calculateAndCacheFeatures,
        readForwardFeaturesFromCache,
        readForwardAndBackwardFeaturesFromCache
    }
}
