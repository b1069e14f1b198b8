// Stand-in for UnityEngine.Cursor (the Unity engine's mouse cursor): keeps whether it is visible.
namespace UnityEngine
{
    public static class Cursor
    {
        private static bool s_Visible = true;

        public static bool visible { get { return s_Visible; } set { s_Visible = value; } }
    }
}
