using System.Collections.Generic;

/// <summary>
/// The configuration values that the server sends with the profile (its "config" entry), loaded each
/// time a profile is parsed; empty when the profile has none.
/// </summary>
public static class ServerConfig
{
    private static Dictionary<string, object> values = new Dictionary<string, object>();

    public static void Load(Dictionary<string, object> profileJson)
    {
        var config = profileJson == null ? null : profileJson.Get<Dictionary<string, object>>("config", true, null);
        values = config ?? new Dictionary<string, object>();
    }
}
