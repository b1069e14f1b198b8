// Stand-in for UnityEngine.Screen (the Unity engine's display window): a desktop window of fixed size that
// keeps the values set on it (resolution, full screen, orientation, sleep timeout); nothing is shown.
namespace UnityEngine
{
    public static class Screen
    {
        private const int DesktopWidth = 1920;
        private const int DesktopHeight = 1080;

        private static int s_Width = DesktopWidth;
        private static int s_Height = DesktopHeight;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }

        public static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = DesktopWidth, height = DesktopHeight, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }

        static Screen()
        {
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
