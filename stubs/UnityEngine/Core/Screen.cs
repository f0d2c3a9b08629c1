// Stand-in for the Unity engine's Screen (a fixed-size screen; SetResolution changes it).
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public static class Screen
    {
        /// <summary>
        /// The size starts fixed at 1280 by 720 and changes only through SetResolution. Unity
        /// reports the real display size.
        /// </summary>
        static int s_Width = 1280;
        static int s_Height = 720;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get; set; }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

        static Screen()
        {
            dpi = 160f;
            sleepTimeout = SleepTimeout.SystemSetting;
            fullScreen = true;
            orientation = ScreenOrientation.LandscapeLeft;
        }

        /// <summary>
        /// The new size applies at once here. In Unity, the change takes effect at the end of the
        /// current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }
}
