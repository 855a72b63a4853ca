// Stand-in for the Unity engine: Screen, Resolution, FullScreenMode and ScreenCapture. The screen is 1920 x 1080 until SetResolution.
namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        // The display the window sits on.
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }

    public static class ScreenCapture
    {
        // Written at the end of the frame: a blank PNG of the screen's size, and beside it
        // filename + ".txt" listing the GUI controls drawn in the frame.
        public static void CaptureScreenshot(string filename) { GuiHost.Capture(filename); }
    }
}
