using UnityEngine;

/// <summary>
/// The screen's dots per inch, for sizes in inches; 160 (Android's baseline) when the device
/// does not tell.
/// </summary>
public static class DPIManager
{
    private const float DEFAULT_DPI = 160f;

    public static float GetDPI()
    {
        return Screen.dpi > 0f ? Screen.dpi : DEFAULT_DPI;
    }

    public static float GetDPIW()
    {
        return GetDPI();
    }

    public static float GetDPIH()
    {
        return GetDPI();
    }
}
