/// <summary>
/// Builds paths to per-instrument ad definition files: remote ones as "/Premium/" + directory +
/// file name + ".json", and Resources ones as directory + file name with no extension. For example,
/// Piano in the default directory gives "/Premium/Definitions/PianoDefs.json" and
/// "Definitions/PianoDefs", and any unlisted instrument uses "Defs". AdsDir takes the first
/// matching check: licensed content plans, then the weekly plan toggle, then AcMEHGf.LJEDKOB() with
/// the platform, where iOS picks its directory by whether the trial duration value is 30. Otherwise
/// it gives "Definitions/", which the Default getters always use.
/// </summary>
public static class AdDefinitionsPaths
{
    private const string PremiumPrefix = "/Premium/";
    private const string DefinitionsDir = "Definitions/";
    private const string DefaultDefs = "Defs";
    private const string PianoDefs = "PianoDefs";
    private const string UkuleleDefs = "UkuleleDefs";
    private const string BassDefs = "BassDefs";
    private const string VoiceDefs = "VoiceDefs";
    private const string JsonExtension = ".json";

    private static string AdsDir
    {
        get
        {
            if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
            {
                if (AcMEHGf.LJEDKOB())
                {
                    return "Definitions/LicensedContentFreeTrial/";
                }
                return "Definitions/LicensedContent/";
            }
            if (FeatureToggles.WeeklyPlan.IsEnabled)
            {
                return "Definitions/WeeklyPlanExperiments/";
            }
            if (AcMEHGf.LJEDKOB() && PlatformDefines.IOS)
            {
                if (VariableDeclarations.Revenue.IosPlansFreeTrialDuration.Value == 30)
                {
                    return "Definitions/FreeTrialExperiments/";
                }
                return "Definitions/FreeTrialExperimentsStandalone/";
            }
            if (AcMEHGf.LJEDKOB() && PlatformDefines.Android)
            {
                return "Definitions/FreeTrialExperimentsAndroid/";
            }
            if (AcMEHGf.LJEDKOB() && PlatformDefines.Standalone)
            {
                return "Definitions/FreeTrialExperimentsStandalone/";
            }
            return DefinitionsDir;
        }
    }

    public static string GetRemoteAdsPath(Instrument instrument)
    {
        return GetRemotePath(AdsDir, instrument);
    }

    public static string GetRemoteDefaultAdsPath(Instrument instrument)
    {
        return GetRemotePath(DefinitionsDir, instrument);
    }

    public static string GetLocalAdsPath(Instrument instrument)
    {
        return GetResourcePath(AdsDir, instrument);
    }

    public static string GetLocalDefaultAdsPath(Instrument instrument)
    {
        return GetResourcePath(DefinitionsDir, instrument);
    }

    private static string GetDefsFileName(Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Piano:
                return PianoDefs;
            case Instrument.Bass:
                return BassDefs;
            case Instrument.Ukulele:
                return UkuleleDefs;
            case Instrument.Voice:
                return VoiceDefs;
            default:
                return DefaultDefs;
        }
    }

    private static string GetRemotePath(string directory, Instrument instrument)
    {
        return PremiumPrefix + directory + GetDefsFileName(instrument) + JsonExtension;
    }

    private static string GetResourcePath(string directory, Instrument instrument)
    {
        return directory + GetDefsFileName(instrument);
    }
}
