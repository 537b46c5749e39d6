using Pridedex.DeviceManager;
using Pridedex.HUDManager;

/// <summary>
/// The Android variant; it inherits every editor behaviour unchanged.
/// </summary>
public class DeviceManagerAndroid : DeviceManager
{
    public DeviceManagerAndroid()
    {
    }
}
