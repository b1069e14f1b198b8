/// <summary>The features this build of the app supports, read from the feature flags (off unless set).</summary>
public static class AppFeatures
{
    public static class Supported
    {
        /// <summary>Activity counted in active weeks (the activity graph marks them).</summary>
        public static bool ActiveWeeks
        {
            get { return FeatureFlagManager.IsEnabled("ActiveWeeks"); }
        }
    }
}
