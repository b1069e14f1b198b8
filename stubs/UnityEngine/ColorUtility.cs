// Stand-in for UnityEngine.ColorUtility (the Unity engine's colour/HTML string helpers), computed for real.
namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }
    }
}
