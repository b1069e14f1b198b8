// Stand-in for UnityEngine.Display (the Unity engine's list of monitors): one display the size of the Screen.
namespace UnityEngine
{
    public class Display
    {
        private static readonly Display s_Main = new Display();

        public static Display[] displays { get { return new[] { s_Main }; } }

        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
    }
}
