/*
 * Holds the app's palette as Color32 constants. The top level has greys from dark to light plus
 * the accent green, orange and red, and the nested classes group colours for badges and for
 * gameplay screens. The phrase colour methods return Color, which Unity converts implicitly from
 * these Color32 values, so callers get floating-point colours with channels from 0 to 1.
 */
using UnityEngine;

public static class Colors
{
    /// <summary>
    /// Grey1 to Grey7 get lighter as the number rises; Grey7 is nearly white.
    /// </summary>
    public static readonly Color32 Grey1 = new Color32(13, 14, 15, 255);
    public static readonly Color32 Grey2 = new Color32(14, 15, 18, 255);
    public static readonly Color32 Grey3 = new Color32(20, 21, 23, 255);
    public static readonly Color32 Grey4 = new Color32(33, 35, 38, 255);
    public static readonly Color32 Grey5 = new Color32(56, 59, 65, 255);
    public static readonly Color32 Grey6 = new Color32(84, 89, 97, 255);
    public static readonly Color32 Grey7 = new Color32(228, 233, 245, 255);
    public static readonly Color32 White = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Alpha is 0, so this colour is fully transparent.
    /// </summary>
    public static readonly Color32 Clear = new Color32(0, 0, 0, 0);

    public static readonly Color32 Green = new Color32(111, 193, 62, 255);
    public static readonly Color32 Orange = new Color32(244, 150, 78, 255);
    public static readonly Color32 Red = new Color32(225, 61, 66, 255);

    /// <summary>Colours of evaluated phrases (the timeline's markers): played right, right in a
    /// voice exercise, missed, and partly right.</summary>
    public static Color GoodPhraseColor() { return Green; }
    /// <summary>
    /// Uses the same green as GoodPhraseColor, so a good voice phrase looks the same as any other
    /// good phrase.
    /// </summary>
    public static Color VoiceGoodPhraseColor() { return Green; }
    public static Color BadPhraseColor() { return Red; }
    public static Color PartlyCorrectPhraseColor() { return Orange; }

    /// <summary>
    /// Colours for badges. Gold, Silver and Bronze sit beside numbered orange and green shades.
    /// </summary>
    public static class Badges
    {
        public static readonly Color32 Orange1 = new Color32(242, 105, 68, 255);
        public static readonly Color32 Orange2 = new Color32(214, 122, 45, 255);
        public static readonly Color32 Orange3 = new Color32(198, 143, 62, 255);
        public static readonly Color32 Gold = new Color32(226, 194, 61, 255);
        public static readonly Color32 Silver = new Color32(179, 179, 179, 255);
        public static readonly Color32 Bronze = new Color32(232, 128, 57, 255);
        public static readonly Color32 Green1 = new Color32(68, 145, 32, 255);
        public static readonly Color32 Green2 = new Color32(28, 175, 112, 255);
        public static readonly Color32 Blue = new Color32(24, 136, 211, 255);
        public static readonly Color32 Purple = new Color32(98, 87, 211, 255);
        public static readonly Color32 Magenta = new Color32(216, 108, 239, 255);
        public static readonly Color32 Locked = new Color32(155, 155, 155, 255);
        public static readonly Color32 Black = new Color32(0, 0, 0, 255);
    }

    /// <summary>
    /// Most entries come in Perform and Practice pairs, with green tones for Perform and blue tones
    /// for Practice.
    /// </summary>
    public static class Gameplay
    {
        public static readonly Color32 PerformModeBackgroundBright = new Color32(179, 231, 148, 255);
        public static readonly Color32 PerformModeBackgroundDark = new Color32(130, 179, 98, 255);
        public static readonly Color32 PracticeModeBackgroundBright = new Color32(174, 209, 249, 255);
        public static readonly Color32 PracticeModeBackgroundDark = new Color32(107, 168, 238, 255);
        public static readonly Color32 PerformModeLyrics = new Color32(85, 123, 66, 255);
        public static readonly Color32 PracticeModeLyrics = new Color32(67, 118, 176, 255);
        /// <summary>
        /// Alpha 230 makes this slightly translucent, while its Practice counterpart is opaque.
        /// </summary>
        public static readonly Color32 PerformModeMaskGradientBottom = new Color32(230, 246, 224, 230);
        public static readonly Color32 PracticeModeMaskGradientBottom = new Color32(221, 249, 255, 255);
        /// <summary>
        /// Alpha 51 of 255 is about 20 percent opacity.
        /// </summary>
        public static readonly Color32 PerformModeMaskShadow = new Color32(85, 137, 60, 51);
        public static readonly Color32 PracticeModeMaskShadow = new Color32(67, 118, 176, 51);
        /// <summary>
        /// Despite its name, alpha 8 of 255 is about 3 percent opacity.
        /// </summary>
        public static readonly Color32 NonTransparentGridBlock = new Color32(255, 255, 255, 8);
    }
}
