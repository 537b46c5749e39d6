using Pridedex.DeviceManager;
using Pridedex.HUDManager;

/// <summary>
/// The iOS variant; for now it inherits every editor behaviour unchanged.
/// </summary>
public class DeviceManagerIOS : DeviceManager
{
    public DeviceManagerIOS()
    {
    }
}
