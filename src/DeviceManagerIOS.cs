using Pridedex.DeviceManager;
using Pridedex.HUDManager;

/// <summary>
/// The iOS variant; it inherits every editor behaviour unchanged.
/// </summary>
public class DeviceManagerIOS : DeviceManager
{
    public DeviceManagerIOS()
    {
    }
}
