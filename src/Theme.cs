/*
 * Holds a shared palette of static read-only Colors built from 8-bit RGBA values, each created
 * once when the class is first used. Each Color32 converts implicitly to a Color by dividing every
 * channel by 255, so 128 becomes about 0.502 and 255 becomes 1. Every entry has alpha 255, fully
 * opaque.
 */
using UnityEngine;

public static class Theme
{
    /// <summary>
    /// Greys get brighter from Grey1 to Grey7.
    /// </summary>
    public static readonly Color Grey1 = new Color32(13, 14, 15, 255);
    public static readonly Color Grey2 = new Color32(14, 15, 18, 255);
    public static readonly Color Grey3 = new Color32(20, 21, 23, 255);
    public static readonly Color Grey4 = new Color32(33, 35, 38, 255);
    public static readonly Color Grey5 = new Color32(56, 59, 65, 255);
    public static readonly Color Grey6 = new Color32(84, 89, 97, 255);
    public static readonly Color Grey7 = new Color32(228, 233, 245, 255);

    public static readonly Color White = new Color32(255, 255, 255, 255);

    public static readonly Color Green = new Color32(128, 201, 0, 255);
    public static readonly Color Orange = new Color32(244, 150, 78, 255);
    public static readonly Color Red = new Color32(225, 61, 66, 255);

    /// <summary>
    /// A separate accent set, reached as Theme.Accents, so names such as Orange don't collide with
    /// the top-level colors.
    /// </summary>
    public static class Accents
    {
        public static readonly Color Orange1 = new Color32(242, 105, 68, 255);
        public static readonly Color Orange2 = new Color32(214, 122, 45, 255);
        public static readonly Color Orange3 = new Color32(198, 143, 62, 255);
        public static readonly Color Gold = new Color32(226, 194, 61, 255);
        public static readonly Color Silver = new Color32(179, 179, 179, 255);
        public static readonly Color Bronze = new Color32(232, 128, 57, 255);
        public static readonly Color Green1 = new Color32(68, 145, 32, 255);
        public static readonly Color Green2 = new Color32(28, 175, 112, 255);
        public static readonly Color Blue = new Color32(24, 136, 211, 255);
        public static readonly Color Purple = new Color32(98, 87, 211, 255);
        public static readonly Color Magenta = new Color32(216, 108, 239, 255);
    }
}
