using UnityEngine;

/// <summary>
/// Util class for allowing internal version changes
/// </summary>
public static class VersionGlobals {
	private const string ProductionApiAddress = "https://api.musicapp.example";
	/// <summary>
	/// Runs Reset before any member is first used, so ApiAddress is set before any derived address
	/// is read.
	/// </summary>
	static VersionGlobals() {
		Reset();
	}
	/// <summary>
	/// Api URL
	/// </summary>
	public static string ApiAddress {
		get;
		// Derived addresses are computed on each read, so setting this changes them all.
		set;
	}

	/// <summary>
	/// Gets a value indicating whether we are using production version
	/// </summary>
	public static bool IsUsingProductionApi {
		get {
			// This is an exact, case-sensitive match; any other text, including a trailing slash,
			// counts as non-production.
			return ApiAddress == ProductionApiAddress;
		}
	}

	/// <summary>
	/// WebSite URL corresponding the API URL
	/// </summary>
	public static string WebSiteAddress {
		get {
			// Checks run in order and are case-sensitive; an address matching none of them gets
			// the production site.
			if (ApiAddress.Contains ("devapi")) {
				return "https://dev.musicapp.example";
			} else if (ApiAddress.Contains ("stagingapi")) {
				return "https://staging.musicapp.example";
			} else if (ApiAddress.Contains ("local")) {
				return "http://localhost:3000";
			}
			return "https://app.musicapp.example";
		}
	}

	/// <summary>
	/// The web site's landing address
	/// </summary>
	public static string WebSiteLandingAddress {
		// There is no local branch here, so a local API address gets the production landing
		// address.
		get {
			if (ApiAddress.Contains ("devapi")) {
				return "https://dev.landing.musicapp.example";
			} else if (ApiAddress.Contains ("stagingapi")) {
				return "https://staging.landing.musicapp.example";
			}
			return "https://musicapp.example";
		}
	}

	/// <summary>
	/// Web Socket address
	/// </summary>
	public static string WebSocketAddress {
		get {
			if (IsUsingProductionApi) {
				return "wss://sock.musicapp.example:5051";
			} else if (ApiAddress.ToLower ().Contains ("staging")) {
				return "wss://stagingsock.musicapp.example:5051";
			} else {
				// Dev environment default address
				return "wss://devsock.musicapp.example:5051";
			}

		}
	}

	/// <summary>
	/// Base URL for CloudFront content CDN
	/// </summary>
	public static string CloudFrontBaseUrl {
		get {
			return "https://cdn.musicapp.example";
		}
	}

	/// <summary>
	/// Reset all version values to default
	/// </summary>
	private static void Reset() {
		var res = UnityEngine.Resources.Load ("api_url") as UnityEngine.TextAsset;
		// The api_url asset overrides the default and is trimmed so a trailing newline does not
		// break the production comparison. A missing or empty asset falls back to production.
		if (res != null && !string.IsNullOrEmpty(res.text)) {
			// First try to load our API path from text asset
			ApiAddress = res.text.Trim();
		} else {
			ApiAddress = ProductionApiAddress;
		}
	}

}
