using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One weekly challenge as the server describes it: its songs, when it ends, its two theme
/// colours (hex strings such as "#1A2B3C") and the banner pictures. Banners are downloaded on
/// request and kept until ClearBanner.
/// </summary>
public class WeeklyChallenge
{
    public class Graphics
    {
        [JsonProperty("banner_tall")]
        public string BannerTallUrl { get; set; }

        [JsonProperty("banner_wide")]
        public string BannerWideUrl { get; set; }
    }

    [JsonProperty("_id")]
    public string Id { get; set; }

    public string Name { get; set; }

    public DateTime End { get; set; }

    public Instrument Instrument { get; set; }

    [JsonProperty("background_color")]
    public string BackgroundColorHex { get; set; }

    [JsonProperty("accent_color")]
    public string AccentColorHex { get; set; }

    [JsonProperty("graphic_assets")]
    public Graphics GraphicAssets { get; set; }

    /// <summary>
    /// Not part of the challenge's own JSON: the server sends the songs next to it and the
    /// client attaches them.
    /// </summary>
    [JsonIgnore]
    public List<Song> Songs { get; set; }

    [JsonIgnore]
    public Color32 BackgroundColor { get { return ParseHex(BackgroundColorHex); } }

    [JsonIgnore]
    public Color32 AccentColor { get { return ParseHex(AccentColorHex); } }

    private Texture2D banner;

    public WeeklyChallenge()
    {
        GraphicAssets = new Graphics();
    }

    /// <summary>
    /// The tall banner of the challenge page; null when there is none or the download failed.
    /// </summary>
    public void DownloadBannerTall(Action<Texture2D> callback)
    {
        AvatarLoadHelper.LoadTexture(GraphicAssets.BannerTallUrl, callback);
    }

    /// <summary>
    /// The wide banner of the history list, downloaded once and kept until ClearBanner.
    /// </summary>
    public void GetBannerImage(Action<Texture2D> callback)
    {
        if (banner != null)
        {
            callback(banner);
            return;
        }
        AvatarLoadHelper.LoadTexture(GraphicAssets.BannerWideUrl, texture =>
        {
            banner = texture;
            callback(texture);
        });
    }

    /// <summary>
    /// Lets go of the kept wide banner, so rows scrolled out of view free their pictures.
    /// </summary>
    public void ClearBanner()
    {
        banner = null;
    }

    /// <summary>
    /// "#RRGGBB" or "RRGGBB" (optionally with alpha "AA" at the end); anything else is white.
    /// </summary>
    private static Color32 ParseHex(string hex)
    {
        if (string.IsNullOrEmpty(hex))
        {
            return new Color32(255, 255, 255, 255);
        }
        string digits = hex.TrimStart('#');
        uint value;
        if ((digits.Length != 6 && digits.Length != 8) ||
            !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            return new Color32(255, 255, 255, 255);
        }
        if (digits.Length == 6)
        {
            value = (value << 8) | 0xFF;
        }
        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
