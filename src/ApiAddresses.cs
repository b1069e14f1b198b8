using UnityEngine;

public static class ApiAddresses
{
    /// <summary>
    /// Reset reads the bundled api_url text asset. A missing asset or empty text falls back to
    /// production. Trimming drops a trailing newline, which would otherwise fail the exact match in
    /// IsUsingProductionApi.
    /// </summary>
    private const string ProductionApiAddress = "https://api.privaren.example";
    static ApiAddresses()
    {
        Reset();
    }

    public static string ApiAddress { get; set; }
    public static bool IsUsingProductionApi
    {
        get
        {
            // Note: keep this in sync with the scripts Jenkins and debug menu uses to change api url!
            return ApiAddress == ProductionApiAddress;
        }
    }

    public static string WebSiteAddress
    {
        get
        {
            // The first substring match wins. An address that matches none of these maps to the
            // main site.
            if (ApiAddress.Contains("devapi")) return "https://dev.privaren.example";
            if (ApiAddress.Contains("stagingapi")) return "https://staging.privaren.example";
            if (ApiAddress.Contains("local")) return "http://localhost:3000";
            return "https://app.privaren.example";
        }
    }

    public static string WebSocketAddress
    {
        get
        {
            if (IsUsingProductionApi)
                return "wss://sock.privaren.example:5051";
            if (ApiAddress.ToLower().Contains("staging"))
                return "wss://stagingsock.privaren.example:5051";
            return "wss://devsock.privaren.example:5051";
        }
    }
    
    /// <summary>
    /// The content CDN: the production one unless the build names another in the bundled cdn_url text asset, read as
    /// api_url is.
    /// </summary>
    public static string CloudFrontBaseUrl { get; set; }

    private static void Reset()
    {
        var url = Resources.Load("api_url") as TextAsset;
        if (url != null && !string.IsNullOrEmpty(url.text))
            ApiAddress = url.text.Trim();
        else
            ApiAddress = ProductionApiAddress;

        var cdn = Resources.Load("cdn_url") as TextAsset;
        CloudFrontBaseUrl = cdn != null && !string.IsNullOrEmpty(cdn.text) ? cdn.text.Trim() : "https://cdn.privaren.example";
    }
}
