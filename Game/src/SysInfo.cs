using UnityEngine;

/// <summary>
/// Screen orientation changes that can be undone: SetLastScreenOrientation goes back to the one
/// before the last SetScreenOrientation.
/// </summary>
public class SysInfo
{
    private static ScreenOrientation lastOrientation = ScreenOrientation.LandscapeLeft;

    public static void SetScreenOrientation(ScreenOrientation orientation)
    {
        lastOrientation = Screen.orientation;
        Screen.orientation = orientation;
    }

    public static void SetLastScreenOrientation()
    {
        Screen.orientation = lastOrientation;
    }
}
