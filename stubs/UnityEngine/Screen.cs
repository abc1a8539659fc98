// Stand-in for the Unity engine (UnityEngine): Screen (no display: a 1920x1080 screen that keeps what is set). The
// last SetResolution is kept between runs in the persistent data folder, as the engine keeps it.
using System.IO;

namespace UnityEngine
{
    public static class Screen
    {
        static int s_Width, s_Height;
        static bool s_FullScreen;

        static string SavedPath { get { return Path.Combine(Application.persistentDataPath, "screen.txt"); } }

        static Screen() { Reset(); }

        public static int width { get { return s_Width; } }

        public static int height { get { return s_Height; } }

        public static float dpi { get { return 96f; } }

        public static bool fullScreen
        {
            get { return s_FullScreen; }
            set { s_FullScreen = value; }
        }

        public static int sleepTimeout { get; set; }

        public static ScreenOrientation orientation { get; set; }

        /// <summary>
        /// Gives the size last set; Unity gives the desktop's resolution here when the player runs
        /// in a window.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = s_Width, height = s_Height }; } }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 },
                    new Resolution { width = 2560, height = 1440 }
                };
            }
        }

        /// <summary>
        /// Width, height and fullScreen change at once in this stub, while Unity applies a
        /// resolution switch only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            s_FullScreen = fullscreen;
            File.WriteAllText(SavedPath, width + " " + height + " " + fullscreen);
        }

        internal static void Reset()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_FullScreen = true;
            string path = SavedPath;
            if (File.Exists(path))
            {
                string[] saved = File.ReadAllText(path).Split(' ');
                s_Width = int.Parse(saved[0]);
                s_Height = int.Parse(saved[1]);
                s_FullScreen = bool.Parse(saved[2]);
            }
            sleepTimeout = SleepTimeout.SystemSetting;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
