using System.Collections.Generic;

/// <summary>
/// Feature flags by name, bound once for the whole app by the ProjectContext. A flag that was never
/// set is off.
/// </summary>
public class FeatureFlagManager
{
    static readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();

    public static bool IsEnabled(string flag)
    {
        bool enabled;
        return flags.TryGetValue(flag, out enabled) && enabled;
    }

    public static void SetEnabled(string flag, bool enabled)
    {
        flags[flag] = enabled;
    }
}
