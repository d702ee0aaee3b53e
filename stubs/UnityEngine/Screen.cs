// Stand-in for UnityEngine's Screen and ScreenOrientation (the Unity engine is not here): a 1920x1080 landscape screen.
namespace UnityEngine;

public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

public static class Screen
{
    public static int width => 1920;
    public static int height => 1080;
    public static float dpi => 160f;
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
}
