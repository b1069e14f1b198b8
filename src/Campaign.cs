using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

/// <summary>
/// Campaign, or challenge.
/// </summary>
public class Campaign {
	/// <summary>ID as stored by server.</summary>
	[JsonProperty("_id")]
	public string Id { get; set; }

	/// <summary>Name of the course.</summary>
	public string Name { get; set; }

	/// <summary>Start date.</summary>
	public DateTime Start { get; set; }

	/// <summary>End date.</summary>
	public DateTime End { get; set; }

	/// <summary>Course status.</summary>
	public string Status { get; set; }

	/// <summary>Instrument id required for course</summary>
	public Instrument Instrument { get; set; }

	/// <summary>Instrument configuration.</summary>
	[JsonProperty("graphic_assets")]
	public CampaignAssets GraphicAssets { get; set; }

	/// <summary>Array of songs in this course.</summary>
	[JsonIgnore]
	public List<SongMeta> Songs { get; set; }

	/// <summary>Convenience getter for accent color (color code: #RRGGBB)</summary>
	public Color32 AccentColor {
		// Both color getters read through GraphicAssets, so they require it to be deserialized.
		get {
			return GraphicAssets.AccentColor;
		}
	}

	/// <summary>Convenience getter for background color (color code: #RRGGBB)</summary>
	public Color32 BackgroundColor {
		get {
			return GraphicAssets.BackgroundColor;
		}
	}

	Texture2D cachedBanner;
	Texture2D cachedBannerTall;

	/// <summary>
	/// Fetches the banner and passes it to a completion function.
	/// </summary>
	/// <param name="onbanner">Function passed a texture when banner has been retrieved.</param>
	public void GetBanner (Action<Texture2D> onbanner) {
		// Once cached, the callback runs immediately on the calling thread. Otherwise it runs when
		// the fetch completes, and until then each call starts its own fetch.
		if(cachedBanner != null) {
			onbanner(cachedBanner);
			return;
		}
		MediaFetcher.Fetch(GraphicAssets.BannerUrl, false, (texture) => {
			cachedBanner = texture;
			onbanner(cachedBanner);
		});
	}

	/// <summary>
	/// Fetches the "tall" banner and passes it to a completion function.
	/// </summary>
	/// <param name="onbanner">Function passed a texture when banner has been retrieved.</param>
	public void GetBannerTall (Action<Texture2D> onbanner) {
		if(cachedBannerTall != null) {
			onbanner(cachedBannerTall);
			return;
		}
		MediaFetcher.Fetch(GraphicAssets.BannerTallUrl, false, (texture) => {
			cachedBannerTall = texture;
			onbanner(cachedBannerTall);
		});
	}

	/// <summary>
	/// Clears cached banner for this campaign.
	/// </summary>
	public void ClearCachedBanner() {
		// Only the wide banner is cleared; the tall banner stays cached.
		cachedBanner = null;
	}

	/// <summary>
	/// Contains information about how campaign should be displayed in app.
	/// </summary>
	public class CampaignAssets {
		/// <summary>
		/// Accent color for the campaign.
		/// </summary>
		[JsonProperty("color1")]
		public string AccentColorCode { get; set; }

		/// <summary>
		/// Background color for the campaign.
		/// </summary>
		[JsonProperty("color2")]
		public string BackgroundColorCode { get; set; }

		/// <summary>
		/// URL to get banner (map background) from.
		/// </summary>
		[JsonProperty("banner")]
		public string BannerUrl { get; set; }

		/// <summary>
		/// URL to get tall banner (map background) from.
		/// </summary>
		[JsonProperty("banner_tall")]
		public string BannerTallUrl { get; set; }

		public Color32 AccentColor { get; private set; }
		public Color32 BackgroundColor { get; private set; }

		/// <summary>
		/// Does conversion from string representation of color into Unity Color32.
		/// </summary>
		/// <param name="context">Streaming context.</param>
		[System.Runtime.Serialization.OnDeserialized]
		public void OnDeserialized(System.Runtime.Serialization.StreamingContext context) {
			// Runs after Json.NET fills the object, so missing color codes fall back to fixed
			// defaults. An instance built any other way keeps default(Color32) for both colors.
			AccentColor = ColorExtensions.ToColor(AccentColorCode ?? "#545961");
			BackgroundColor = ColorExtensions.ToColor(BackgroundColorCode ?? "#0D0E0F");
		}
	}
}
